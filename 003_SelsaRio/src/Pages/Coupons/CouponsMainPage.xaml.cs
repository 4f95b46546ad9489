/*
 * Shows the user's loyalty challenges as a tappable list, with a bottom menu for moving to the
 * other main pages. Each time the page appears, and on pull-to-refresh, it shows a loading
 * overlay, fetches challenges off the UI thread, wraps each one in a ChallengeModel, binds the
 * list and hides the overlay. Tapping a challenge opens CouponDetailsPage with that model as a
 * navigation parameter.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using RestaurantApp;
namespace SelsaRio.Pages.Coupons;

public partial class CouponsMainPage : ContentPage
{
    #region Private and Public attributes
    /// <summary>
    /// Null when the manager returns no sequence; ApplyData then binds an empty list.
    /// </summary>
    List<ChallengeModel> ChallengeModels { get; set; }
    public bool CouponPicked { get; set; }
    #endregion

    #region Control Events
    /// <summary>
    /// Pull-to-refresh handler; LoadChallenges clears IsRefreshing once the data is bound, which
    /// stops the spinner.
    /// </summary>
    private async void RefreshViewControlRefreshingEvent(object sender, EventArgs e)
    {
        await LoadChallenges();
    }

    /// <summary>
    /// Besides showing the spinner, this disables the list and every menu button so a second tap
    /// can't start another navigation or load while one is running.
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
        ChallengesCollection.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
    }

    private void EnableControls()
    {
        ChallengesCollection.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }

    /// <summary>
    /// Only a Border whose BindingContext is a ChallengeModel starts navigation; any other tap is
    /// ignored. The overlay stays on until this page appears again, when OnAppearing reloads the
    /// list and hides it.
    /// </summary>
    private async void Challenge_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }

        if (border.BindingContext is ChallengeModel selectedChallenge)
        {
            EnableLoadingOverlay();
            // The key "SelectedChallenge" is the name the details page must read the parameter by.
            var navigationParams = new Dictionary<string, object> { { "SelectedChallenge", selectedChallenge } };
            await Shell.Current.GoToAsync(nameof(CouponDetailsPage), true, navigationParams);

        }
    }

    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        Dispatcher.Dispatch(() => DisableControls());
        await Utils.NavigateToPage("HighlightsPage");
    }

    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        Dispatcher.Dispatch(() => DisableControls());
        await Utils.NavigateToPage("OrdersMapPage");
    }

    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        Dispatcher.Dispatch(() => DisableControls());
        await Utils.NavigateToPage("CardMainPage");
    }

    private void Coupon_Tapped(object sender, TappedEventArgs e)
    {

    }

    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        Dispatcher.Dispatch(() => DisableControls());
        await Utils.NavigateToPage("ProfileMainPage");
    }

    /// <summary>
    /// Runs on every appearance, including the return from a details page, so the list is always
    /// refetched.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        Dispatcher.Dispatch(() => EnableLoadingOverlay());

        await LoadChallenges();

        CouponPicked = false;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Loads the user's challenges from the manager asynchronously and applies the data to the UI.
    /// </summary>
    private async Task LoadChallenges()
    {

        Dispatcher.Dispatch(() => EnableLoadingOverlay());

        List<LoyaltyChallenge>? challenges = null;
        // Task.Run keeps the manager call off the UI thread; all control changes afterwards go
        // through Dispatcher.
        await Task.Run(() => {
            challenges = ApplicationManager.Instance.LoyaltyManager.GetClientChallenges(false)?.ToList();
        });

        ChallengeModels = challenges?.Select(query => new ChallengeModel(query)).ToList();

        // Ends the refresh spinner, binds the data and then hides the overlay, all in one
        // UI-thread step.
        Dispatcher.Dispatch(() => {

            RefreshViewControl.IsRefreshing = false;
            ApplyData();
            TurnOffLoadingOverlay();

        });
    }

    private void ApplyData()
    {
        // Falls back to an empty list so a failed fetch clears the collection instead of leaving
        // old items.
        ChallengesCollection.ItemsSource = ChallengeModels ?? new List<ChallengeModel>();
    }
    #endregion

    #region Constructor
    public CouponsMainPage()
    {
        InitializeComponent();

    }
    #endregion
}
