/*
 * Shows the user terms as HTML fetched through the legal content service, with a loading overlay
 * while they load. When the page appears, the overlay is shown and it disables the navigation
 * controls. The terms are then loaded, and after a one-second pause the bindable WebContent is set
 * on the dispatcher and the overlay is removed. Each navigation handler shows the overlay again
 * before moving to another page.
 */
using SelsaRio.Core;
using SelsaRio.Models;
using WinRestBooking.Unified;
using Microsoft.Maui.Controls;

namespace SelsaRio.Pages.Profile;

public partial class ProfileUserTermsPage : ContentPage
{
    string _WebContent;

    public string WebContent
    {
        get { return _WebContent; }
        // Raising the change notification lets bindings on this page, which is its own binding
        // context, pick up new content.
        set
        {
            _WebContent = value;
            OnPropertyChanged(nameof(WebContent));
        }
    }

    async Task LoadUserTerms()
    {
        // Requests content by the integer value of the UserTerms enum member.
        var model = await LegalContentTemplate.GetLegalContentModelAsync((int)GeneralLegalContentTypeEnum.UserTerms);
        await Task.Delay(1000);

        WebContent = "";
        // A null model and empty content both take this branch, so the overlay is still turned off
        // when nothing loads.
        if (string.IsNullOrEmpty(model?.Content))
            Dispatcher.Dispatch(() =>
            {
                WebContent = "";
                TurnOffLoadingOverlay();
            });
        else
            Dispatcher.Dispatch(() =>
            {
                // Only non-empty content is passed through AddHtmlViewport before being shown.
                WebContent = UnifiedUtils.AddHtmlViewport(model.Content);
                TurnOffLoadingOverlay();
            });
    }

    private void EnableLoadingOverlay()
    {
        // Showing the overlay and disabling the controls together blocks repeated taps while work
        // is in progress.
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
        // The overlay stays on until this page appears again and finishes loading.
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("..");
    }

    async void Home_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("HighlightsPage");
    }

    async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("OrdersMapPage");
    }

    async void Card_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CardMainPage");
    }

    async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CouponsMainPage");
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // Enabling the overlay is queued on the dispatcher while loading starts straight away.
        Dispatcher.Dispatch(() =>
        {
            EnableLoadingOverlay();
        });

        await LoadUserTerms();
    }
    public ProfileUserTermsPage()
	{
		InitializeComponent();
        // Binding to the page itself makes its properties, such as WebContent, the binding source.
        BindingContext = this;
    }
}
