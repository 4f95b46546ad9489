/*
 * Profile's order history: the client's orders from the loyalty manager, with a back arrow and the
 * bottom menu. Every appearance turns on the overlay, which also disables the back arrow and the
 * menu, and LoadOrders takes it off on the UI thread once the list is set. Handlers that leave the
 * page leave the overlay on until it appears again.
 */
using SelsaRio.Core;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Profile;

public partial class ProfileOrderHistoryPage : ContentPage
{
    /// <summary>
    /// The orders the client placed through the app (number, store, date, total), or the "no
    /// orders" text when there are none.
    /// </summary>
    async Task LoadOrders()
    {
        // Orders are read on a thread pool thread and each becomes a row with the date as
        // dd/MM/yyyy and the total as "pt-PT" currency; ToList runs the projection once, so Count
        // below reads a list.
        var orders = (await Task.Run(() => ApplicationManager.Instance.LoyaltyManager.GetClientOrders()))
            .Select(order => new { order.Number, order.StoreName, Date = order.Date.ToString("dd/MM/yyyy"), Total = UnifiedUtils.GetCurrencyString(order.Total, "pt-PT") })
            .ToList();

        // The controls are changed through the Dispatcher so these updates run on the UI thread.
        Dispatcher.Dispatch(() =>
        {
            Orders_CollectionView.ItemsSource = orders;
            // Header and no-orders label never show together: with 3 orders only the header shows,
            // with 0 only the label.
            OrdersHeader.IsVisible = orders.Count > 0;
            NoOrders_Label.IsVisible = orders.Count == 0;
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

    void DisableControls()
    {
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
        Back_Arrow.IsEnabled = false;
    }

    void EnableControls()
    {
        Back_Arrow.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }

    async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // ".." goes back one page through Shell instead of pushing a route.
        await Utils.NavigateToPage("..");
    }

    async void Home_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("HighlightsPage");
    }

    async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("OrdersMapPage");
    }

    async void Card_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CardMainPage");
    }

    async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CouponsMainPage");
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // The overlay goes on before the load, so the back arrow and the menu can't be used while
        // the orders load.
        EnableLoadingOverlay();
        await LoadOrders();
    }

    public ProfileOrderHistoryPage()
    {
        InitializeComponent();
    }
}
