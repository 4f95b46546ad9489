/*
 * Shows one selected highlight's HTML description in a web view, with a loading overlay and a
 * bottom menu for leaving the page. Shell navigation fills SelectedHighlight from the query
 * parameter of the same name. On Loaded, the overlay goes up and the description is rendered.
 * Every back or menu handler raises the overlay, which also disables the controls, before it
 * navigates. Appearing clears the overlay when the page shows again.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using System.ComponentModel;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Home;
[QueryProperty(nameof(SelectedHighlight), nameof(SelectedHighlight))]
public partial class HighlightsInfoPage : ContentPage, INotifyPropertyChanged
{
    /// <summary>
    /// Backing store for SelectedHighlight, declared as a private auto-property rather than a plain
    /// field.
    /// </summary>
    private HighlightDataTemplate _selectedHighlight { get; set; }
    public HighlightDataTemplate SelectedHighlight
    {
        get { return _selectedHighlight; }
        set
        {
            // Compares by reference, so assigning the same object raises no change notification.
            if (_selectedHighlight != value)
            {
                _selectedHighlight = value;
                OnPropertyChanged(nameof(SelectedHighlight));
            }
        }
    }

    private void EnableLoadingOverlay()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        // The overlay and the disabled controls go together, so a tap cannot start a second
        // navigation while one is in flight.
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
        Back_Arrow.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
    }
    private void EnableControls()
    {
        Back_Arrow.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }
    /// <summary>
    /// After a menu handler navigates away, the overlay stays up; this hides it and re-enables the
    /// controls when the page is shown again.
    /// </summary>
    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        TurnOffLoadingOverlay();
    }
    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await ApplyHighlightItems();
    }

    private async Task ApplyHighlightItems()
    {
        await Task.Delay(100);
        // Web view source and overlay controls are UI objects, so they are set through the page
        // dispatcher.
        Dispatcher.Dispatch(() =>
        {
            // Expects SelectedHighlight to be assigned by the query before Loaded fires.
            Webview_Description.Source = new HtmlWebViewSource
            {
                Html = UnifiedUtils.AddHtmlViewport(SelectedHighlight.HighlightDescription)
            };
            TurnOffLoadingOverlay();
        });

    }
    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        Back_Arrow.IsEnabled = false;
        await Utils.NavigateToPage("..");
        // Runs once the navigation task completes, re-enabling the arrow.
        Back_Arrow.IsEnabled = true;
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
    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CardMainPage");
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
    public HighlightsInfoPage()
	{
		InitializeComponent();
        // Binding to the page itself lets the XAML bind to SelectedHighlight directly.
        BindingContext = this;
    }
}
