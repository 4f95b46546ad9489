/*
 * Home tab: lists the server's highlights, opens one when tapped, and leads to the notifications
 * and the other tabs. OnAppearing covers the page with the overlay, which disables the list, the
 * notifications button and the menu, until LoadHighlights has set the list. Each tap that leaves
 * the page turns the overlay on again, and it stays on until the page appears once more.
 */
using SelsaRio.Classes;
using SelsaRio.Core;

namespace SelsaRio.Pages;

public partial class HighlightsPage : ContentPage
{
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
        HighlightsCollection.IsEnabled = false;
        Notifications_Button.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
    }

    private void EnableControls()
    {
        HighlightsCollection.IsEnabled = true;
        Notifications_Button.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }

    /// <summary>
    /// Loads the home page's highlights (CMS texts under HomePageParent); a null list shows the
    /// empty view.
    /// </summary>
    private async Task LoadHighlights()
    {
        var highlights = await HighlightDataTemplate.GetHighlightList(HighlightDataTemplate.HomePageParent);

        HighlightsCollection.ItemsSource = highlights ?? new List<HighlightDataTemplate>();
        // The overlay comes off only after ItemsSource is set, so the list is enabled only once it
        // holds the new items.
        TurnOffLoadingOverlay();
    }

    private async void Highlight_Tapped(object sender, TappedEventArgs e)
    {
        // Only a Border whose binding context is a highlight opens the info page; any other sender
        // does nothing and leaves the overlay off.
        if (sender is Border border && border.BindingContext is HighlightDataTemplate highlight)
        {
            EnableLoadingOverlay();
            // The tapped highlight goes to HighlightsInfoPage as its SelectedHighlight query
            // parameter.
            await Utils.NavigateToPage("HighlightsInfoPage", new Dictionary<string, object> { { "SelectedHighlight", highlight } });
        }
    }

    private async void Notifications_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // isFullPage is true, so once the notifications page is pushed, the pages that were under
        // it are removed and going back leads to the start page.
        await Utils.NavigateToPage("HomeNotificationsPage", null, false, true);
    }

    /// <summary>
    /// This page is the home tab, so tapping Home does nothing.
    /// </summary>
    private void Home_Tapped(object sender, TappedEventArgs e)
    {

    }

    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("OrdersMapPage");
    }

    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("CardMainPage");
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

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // The overlay goes on before loading, so nothing can be tapped until LoadHighlights turns
        // it off.
        EnableLoadingOverlay();
        await LoadHighlights();
    }

    public HighlightsPage()
    {
        InitializeComponent();
    }
}
