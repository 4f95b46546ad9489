/*
 * Shows the loyalty card's balance, in points converted to money, with buttons to the card's other
 * pages and the bottom menu. The page is its own binding context, so setting CardBalance refreshes
 * whatever is bound to it. Each time the page appears, LoadBalance covers it with the loading
 * overlay, which disables every button, reads the balance and uncovers it. Each handler that
 * leaves the page turns the overlay on first, and the next OnAppearing is what turns it off again.
 */
using SelsaRio.Core;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Card;

public partial class CardBalancePage : ContentPage
{
    /// <summary>
    /// Backing field of CardBalance; null until the first load ends.
    /// </summary>
    private string _CardBalance;
    public string CardBalance
    {
        get { return _CardBalance; }
        set
        {
            // Raising the change is what updates the bindings, since the page binds to itself.
            _CardBalance = value;
            OnPropertyChanged(nameof(CardBalance));
        }
    }
    /// <summary>
    /// Shows the overlay, reads the card balance off the UI thread, then hides the overlay again.
    /// </summary>
    private async Task LoadBalance()
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);

        decimal? balance = null;
        // The balance is read on a thread pool thread so the UI thread stays free while the server
        // answers.
        await Task.Run(() =>
        {
            balance = ApplicationManager.Instance.LoyaltyManager.GetConvertedPoints();
        });
        // A null balance shows as zero: GetValueOrDefault turns it into 0 before it is formatted
        // for "pt-PT".
        CardBalance = UnifiedUtils.GetCurrencyString(balance.GetValueOrDefault(), "pt-PT", false);

        Dispatcher.Dispatch(TurnOffLoadingOverlay);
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
        MyCard_Button.IsEnabled = false;
        Transactions_Button.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
    }
    private void EnableControls()
    {
        MyCard_Button.IsEnabled = true;
        Transactions_Button.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }
    private async void MyCard_Button_Clicked(object sender, EventArgs e)
    {
        // The overlay stays on while this page is hidden; LoadBalance turns it off when the page
        // shows again.
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CardMainPage");
    }
    private async void Transactions_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CardTransactionsPage");
    }
    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("HighlightsPage");
    }
    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("OrdersMapPage");
    }
    /// <summary>
    /// This page belongs to the card tab, so tapping it does nothing.
    /// </summary>
    private void Card_Tapped(object sender, TappedEventArgs e)
    {
    }
    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CouponsMainPage");
    }
    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("ProfileMainPage");
    }

    public CardBalancePage()
    {
        InitializeComponent();
        // XAML bindings to CardBalance read this page's own property.
        BindingContext = this;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadBalance();
    }
}
