// Stand-in for the restaurant chain's shared client utilities.
using Microsoft.Maui.ApplicationModel;

namespace WinRestBooking.Unified
{
    public static class UnifiedUtils
    {
        /// <summary>A Portuguese mobile number: 9 digits starting with 9, spaces and a +351 prefix allowed.</summary>
        public static bool ValidatePortuguesePhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            var digits = phoneNumber.Replace(" ", "");
            if (digits.StartsWith("+351"))
                digits = digits.Substring(4);
            return digits.Length == 9 && digits[0] == '9' && digits.All(char.IsAsciiDigit);
        }

        /// <summary>
        /// The amount with two decimals in the culture's format, with the euro sign when ShowSign;
        /// blank for no amount.
        /// </summary>
        public static string GetCurrencyString(decimal? value, string CultureInfo = "pt-PT", bool ShowSign = true)
        {
            if (!value.HasValue)
                return "";

            var text = value.Value.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo(CultureInfo));
            return ShowSign ? text + " €" : text;
        }

        public static string GetCurrencyString(double value, string CultureInfo = "pt-PT", bool ShowSign = true)
            => GetCurrencyString((decimal)value, CultureInfo, ShowSign);

        /// <summary>Wraps an HTML fragment in a page whose viewport fits the phone's width.</summary>
        public static string AddHtmlViewport(string html)
        {
            return "<html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" /></head><body>"
                + html + "</body></html>";
        }
    }
}

namespace MAUIUtils
{
    public static class MAUIUtils
    {
        /// <summary>Opens the app's page in the phone's app store.</summary>
        public static void RedirectToAppStore()
        {
            Launcher.Default.OpenAsync(new Uri("market://details?id=" + AppInfo.Current.PackageName));
        }
    }
}
