/*
 * Shows a privacy policy page. It fetches the policy's HTML content, exposes it through the
 * bindable WebContent property and covers the page with a loading overlay while it waits. The
 * overlay and the navigation controls switch together: showing the overlay disables every menu
 * button and the back arrow, and hiding it enables them again. Each time the page appears, the
 * overlay is shown and the content is reloaded.
 */
using SelsaRio.Core;
using SelsaRio.Models;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Profile;

public partial class ProfilePrivacyPolicyPage
{
    private string _WebContent;
    /// <summary>
    /// Raising the change notification lets XAML bindings pick up each new HTML string, because the
    /// page is its own BindingContext.
    /// </summary>
    public string WebContent
    {
        get => _WebContent;
        set
        {
            _WebContent = value;
            OnPropertyChanged("WebContent");
        }
    }

    private async Task LoadPolicy()
    {
        LegalContentTemplate model = await LegalContentTemplate.GetLegalContentModelAsync(198);
        await Task.Delay(1000);

        // Clears any previous policy text before the final value is set inside the dispatched
        // callbacks below.
        WebContent = "";
        // A null model and empty content both take this branch. The overlay is still turned off,
        // so the page is not left blocked.
        if(string.IsNullOrEmpty(model?.Content))
        {
            Dispatcher.Dispatch(() => {
                WebContent = "";
                TurnOffLoadingOverlay();
            });
            return;
        }

        Dispatcher.Dispatch(() =>
        {
            // The content is passed through UnifiedUtils.AddHtmlViewport before it is bound.
            WebContent = UnifiedUtils.AddHtmlViewport(model.Content);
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
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;

        Back_Arrow.IsEnabled = false;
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
    /// Each navigation handler shows the overlay and disables the controls before awaiting
    /// navigation, so no further taps are accepted while it runs.
    /// </summary>
    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();

        await Utils.NavigateToPage("..");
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


    /// <summary>
    /// This runs on every appearance, so the policy is fetched again each time.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Dispatcher.Dispatch(EnableLoadingOverlay);
        await LoadPolicy();
    }

    public ProfilePrivacyPolicyPage()
	{
		InitializeComponent();
		BindingContext = this;
    }
}
