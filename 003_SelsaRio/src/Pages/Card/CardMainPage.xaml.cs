/*
 * Shows the signed-in client's loyalty card: the last nine characters of its card code as QR text
 * and card number, the balance from converted points, and the savings from card statistics. The
 * page is its own binding context, so every value reaches the XAML through a property setter.
 * LoadCard runs on each appearance and on refresh. Blocking loyalty calls run in Task.Run, and a
 * loading overlay with the controls disabled covers each load, voucher redemption and navigation.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using WinRestBooking.Unified;
using ZXing;

namespace SelsaRio.Pages.Card;

public partial class CardMainPage : ContentPage
{
    bool FirstLoad { get; set; } = true;
    private string _QRCodeString;
    private string _AvailableBalance;
    private string _CardSavings;
    private string _CardNumberString;
    private string CardNumber { get; set; }
    /// <summary>
    /// Each of the four setters stores the value and raises OnPropertyChanged, which is what
    /// redraws the bound views; writing a backing field directly would leave the screen stale.
    /// </summary>
    public string QRCodeString
    {
        get { return _QRCodeString; }
        set
        {
            _QRCodeString = value;
            OnPropertyChanged(nameof(QRCodeString));
        }
    }
    public string AvailableBalance
    {
        get { return _AvailableBalance; }
        set
        {
            _AvailableBalance = value;
            OnPropertyChanged(nameof(AvailableBalance));
        }
    }
    public string CardSavings
    {
        get { return _CardSavings; }
        set
        {
            _CardSavings = value;
            OnPropertyChanged(nameof(CardSavings));
        }
    }
    public string CardNumberString
    {
        get { return _CardNumberString; }
        set
        {
            _CardNumberString = value;
            OnPropertyChanged(nameof(CardNumberString));
        }
    }
    /// <summary>
    /// Turns the overlay on first and off last through the dispatcher. In between it sets the card
    /// fields and balance on the calling thread, then fetches statistics on a worker thread, then
    /// sets the savings.
    /// </summary>
    private async Task LoadCard()
    {

        Dispatcher.Dispatch(() =>
        {
            EnableLoadingOverlay();
        });

        CardNumber = ApplicationManager.Instance.LoyaltyManager.Client.CodCartao;
        // Keeps the last nine characters: the code 1234567890123 becomes 567890123 and is shown as
        // "Nº 567890123". A code shorter than nine characters makes this range throw.
        CardNumber = CardNumber[^9..];
        QRCodeString = CardNumber;
        CardNumberString = $"Nº {CardNumber}";
        // A null points value is shown as zero, formatted as pt-PT currency.
        AvailableBalance = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.LoyaltyManager.GetConvertedPoints().GetValueOrDefault(), "pt-PT", false);
        RestaurantApp.CardStatistic cardStatistic = null;
        // The statistics call runs off the UI thread; any exception is swallowed, so cardStatistic
        // stays null.
        await Task.Run(() =>
        {
            try
            {
                cardStatistic = ApplicationManager.Instance.LoyaltyManager.GetCardStatisticDiscounts(false);
            }
            catch (Exception)
            {
            }
        });
        // Without statistics (a null answer or a failed call) the savings stay blank and the
        // overlay is still turned off.
        CardSavings = UnifiedUtils.GetCurrencyString(cardStatistic?.Discount, "pt-PT", false);

        Dispatcher.Dispatch(() =>
        {
            TurnOffLoadingOverlay();
        });
    }
    private void EnableLoadingOverlay()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        DisableControls();
    }
    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        EnableControls();
    }
    private void DisableControls()
    {
        // The voucher entry too, so its enter key cannot redeem again while a call runs.
        VoucherCode_Entry.IsEnabled = false;
        Transactions_Button.IsEnabled = false;
        Balance_Button.IsEnabled = false;
        Refresh_Button.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;

    }
    /// <summary>
    /// Re-enables exactly the controls DisableControls turns off, so the two lists must change
    /// together.
    /// </summary>
    private void EnableControls()
    {
        VoucherCode_Entry.IsEnabled = true;
        Transactions_Button.IsEnabled = true;
        Balance_Button.IsEnabled = true;
        Refresh_Button.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }
    private async void VoucherCode_Entry_Completed(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);

        // Starting from IsNotValid means only an explicit IsValid from the loyalty manager shows
        // the success popup.
        RestaurantApp.Loyalty.ActiveVoucherResult result = RestaurantApp.Loyalty.ActiveVoucherResult.IsNotValid;

        await Task.Run(() =>
         {
             // An entry left empty has no text: no code, so the error popup; a failed call leaves
             // IsNotValid, so the error popup too.
             try
             {
                 // The entry's text is read on the worker thread inside Task.Run.
                 result = ApplicationManager.Instance.LoyaltyManager.CreateForExternalVoucher(VoucherCode_Entry.Text?.Trim(), false);
             }
             catch (Exception)
             {
             }
            
         });

        if (result == RestaurantApp.Loyalty.ActiveVoucherResult.IsValid)
            this.ShowPopup(new AlertPopUp(AppResources.CardPage_VoucherTitle, AppResources.AddedVoucher_Ok, AppResources.General_Ok));
        else
            this.ShowPopup(new AlertPopUp(AppResources.CardPage_VoucherTitle, AppResources.AddedVoucher_Error, AppResources.General_Ok));

        // The overlay is lifted only after the result popup has been shown.
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }
    private async void Refresh_Button_Clicked(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);
        // Clears the displayed values so old figures are not shown while reloading; QRCodeString
        // is left as it was.
        AvailableBalance = "";
        CardSavings = "";
        CardNumberString = "";
        await LoadCard();
    }
    private async void Balance_Button_Clicked(object sender, EventArgs e)
    {
        // The overlay stays up while navigating; only TurnOffLoadingOverlay, as at the end of
        // LoadCard, lifts it.
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CardBalancePage");
    }
    private async void Transactions_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CardTransactionsPage");
    }
    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("HighlightsPage");
    }
    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("OrdersMapPage");
    }
    /// <summary>
    /// This is already the card page, so the card menu tap does nothing.
    /// </summary>
    private void Card_Tapped(object sender, TappedEventArgs e)
    {
    }
    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CouponsMainPage");
    }
    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("ProfileMainPage");
    }

    public CardMainPage()
    {
        InitializeComponent();
        // Binding to the page itself lets the XAML read the four notifying properties.
        BindingContext = this;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Queued before the await so the overlay covers the whole load, which starts straight
        // away.
        Dispatcher.Dispatch(EnableLoadingOverlay);
        await LoadCard();
    }

}
