/*
 * Shows the details of a challenge passed in through Shell query navigation, and runs a loading
 * overlay around the page's lifecycle and its navigation. The SelectedChallenge property receives
 * the query value and notifies bindings, which resolve against the page itself. The Loaded handler
 * shows the overlay. OnAppearing hides it, then hides it again on the dispatcher after a
 * half-second delay. Each navbar handler shows the overlay and disables the back arrow and menu
 * buttons before awaiting navigation.
 */
using SelsaRio.Classes;
using SelsaRio.Core;

namespace SelsaRio.Pages.Coupons;

[QueryProperty(nameof(SelectedChallenge), "SelectedChallenge")]
public partial class CouponDetailsPage : ContentPage
{
    ChallengeModel selected_challenge;
    /// <summary>
    /// Filled from the "SelectedChallenge" query parameter; PropertyChanged is raised only when the
    /// new value differs, so bindings refresh once per new challenge.
    /// </summary>
    public ChallengeModel SelectedChallenge
    {
        get => selected_challenge;
        set
        {
            if (selected_challenge != value)
            {
                selected_challenge = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Waits 500 ms, then hides the overlay through the Dispatcher so the controls are changed on
    /// the UI thread.
    /// </summary>
    private async Task ApplyCouponItems()
    {
        await Task.Delay(500);
        Dispatcher.Dispatch(() =>
        {
            TurnOffLoadingOverlay();
        });
    }

    #region TOGGLE LOAD
    /// <summary>
    /// Shows the overlay border, starts the spinner and disables the back arrow and all five menu
    /// buttons; TurnOffLoadingOverlay reverses each step.
    /// </summary>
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
    #endregion

    #region OVERRIDE E LOAD
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        TurnOffLoadingOverlay();
        await ApplyCouponItems();
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
    }
    #endregion

    #region NAVBAR E MENU
    async void BackArrow_Clicked(System.Object sender, System.EventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("..");
    }

    async void Home_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("HighlightsPage");
    }

    async void Order_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("OrdersMapPage");
    }

    async void Card_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("CardMainPage");
    }

    /// <summary>
    /// Tapping the coupons entry does nothing on this page.
    /// </summary>
    void Coupon_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    { }

    async void Profile_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("ProfileMainPage", null, false, true);
    }
    #endregion

    public CouponDetailsPage()
    {
        InitializeComponent();
        // Points XAML bindings at the page itself so they can reach SelectedChallenge.
        BindingContext = this;
    }
}
