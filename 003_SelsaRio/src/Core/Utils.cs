using System.Net.Mail;
using RestaurantApp;

namespace SelsaRio.Core;

public static class Utils
{
    /// <summary>
    /// Shell navigation by route: ".." goes back; any other route is pushed with the dictionary as
    /// its query parameters. isFullPage leaves nothing under the new page to go back to but the
    /// start page, isReplace takes the current page off the stack, isAbsoluteRoute makes the route
    /// absolute ("//route").
    /// </summary>
    public static async Task NavigateToPage(string route, object parameters = null, bool isAbsoluteRoute = false, bool isFullPage = false, bool isReplace = false)
    {
        // Yielding first lets a call made while the window is still being built (MainPage's
        // Loaded) run once Shell.Current is set.
        await Task.Yield();
        var shell = Shell.Current;

        if (route == "..")
        {
            await shell.GoToAsync(route);
            return;
        }

        var previousPages = shell.Navigation.NavigationStack.Where(query => query != null).ToList();
        var target = isAbsoluteRoute ? "//" + route : route;
        if (parameters is IDictionary<string, object> query)
            await shell.GoToAsync(target, query);
        else
            await shell.GoToAsync(target);

        if (isFullPage)
            previousPages.ForEach(shell.Navigation.RemovePage);
        else if (isReplace && previousPages.Count > 0)
            shell.Navigation.RemovePage(previousPages[^1]);
    }

    /// <summary>
    /// The line and every line below it in the current cart (children, their children and so on);
    /// empty for no line.
    /// </summary>
    public static IEnumerable<CartItem> GetCartItemChilds(CartItem item)
    {
        var lines = new List<CartItem>();
        if (item == null)
            return lines;

        lines.Add(item);
        var cartLines = ApplicationManager.Instance.CurrentCart.Lines;
        for (int i = 0; i < lines.Count; i++)
            lines.AddRange(cartLines.Where(query => query.ParentId == lines[i].Id));

        return lines;
    }

    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        return MailAddress.TryCreate(email.Trim(), out var address) && address.Address == email.Trim() && address.Host.Contains('.');
    }

    /// <summary>
    /// A Portuguese tax number (NIF): 9 digits whose last is the mod-11 check digit of the first 8
    /// (weights 9 to 2; a remainder below 2 gives 0).
    /// </summary>
    public static bool ValidatePortugueseTaxId(string nif)
    {
        if (nif == null || nif.Length != 9 || !nif.All(char.IsAsciiDigit))
            return false;

        int sum = 0;
        for (int i = 0; i < 8; i++)
            sum += (nif[i] - '0') * (9 - i);

        int remainder = sum % 11;
        int checkDigit = remainder < 2 ? 0 : 11 - remainder;
        return nif[8] - '0' == checkDigit;
    }
}
