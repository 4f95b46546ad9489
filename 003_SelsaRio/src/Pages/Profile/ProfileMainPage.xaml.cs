/*
 * Code-behind for the profile screen. Taps on profile options and on the bottom menu show a
 * loading overlay, disable the twelve listed controls, and navigate by page name through
 * Utils.NavigateToPage. OnAppearing clears the overlay and re-enables the controls each time the
 * page shows again. Logout and account deletion first ask for confirmation in a ChoicePopUp and
 * act only when it returns true. Deletion runs ForgetClient off the UI thread; on success it shows
 * an alert, logs out and moves to the login page.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using CommunityToolkit.Maui.Views;

namespace SelsaRio.Pages.Profile;

public partial class ProfileMainPage : ContentPage
{
    /// <summary>
    /// Deletion runs only when the popup returns bool true. False, or any non-bool result such as
    /// null, skips it.
    /// </summary>
    async Task RightToForget()
    {
		var popup = new ChoicePopUp(SelsaRio.Resources.Localization.AppResources.ProfilePage_RightToForgetTitle, SelsaRio.Resources.Localization.AppResources.ProfilePage_RightToForgetQuestion);
        var result = await this.ShowPopupAsync(popup);

        if (result is bool option)
        {
            if (option)
            {
                // Dispatcher.Dispatch queues the overlay change on the UI thread instead of
                // running it inline before the await.
                Dispatcher.Dispatch(() => EnableLoadingOverlay());
                await DeleteAccount();
            }
        }

        // This runs on every path, including when the user declines. It restores the controls that
        // RightToForget_Tapped disabled before opening the popup.
        Dispatcher.Dispatch(() => TurnOffLoadingOverlay());
    }

    async Task DeleteAccount()
    {    
        // This stays false unless ForgetClient returns true. A failed deletion therefore shows no
        // alert and just returns, and the caller then clears the overlay.
        bool forgotten = false;

        // Task.Run moves the synchronous ForgetClient call to a thread-pool thread, so the UI
        // thread stays free to draw the spinner while it runs.
        await Task.Run(async () =>
        {
            forgotten = ApplicationManager.Instance.ForgetClient();
        });

        if (forgotten)
        {
            await this.ShowPopupAsync(new AlertPopUp(SelsaRio.Resources.Localization.AppResources.Alert_AccountDelete_Title,
                SelsaRio.Resources.Localization.AppResources.ProfilePage_AccountDeletedSuccess, 
                SelsaRio.Resources.Localization.AppResources.General_Ok));

            // Logging out and leaving for the login page follow the success alert once it is
            // closed, so the session no longer points at the deleted account.
            ApplicationManager.Instance.UserLogout();
            Utils.NavigateToPage("LoginSignUpPage");
        }
    }

    /// <summary>
    /// This is the inverse of TurnOffLoadingOverlay. The spinner and the disabled controls are
    /// always switched together.
    /// </summary>
    void EnableLoadingOverlay()
    {
        DisableControls();
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    void TurnOffLoadingOverlay()
    {
        EnableControls();
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
    }

    /// <summary>
    /// EnableControls must list the same twelve controls as this method. A control added to only
    /// one of them would stay stuck disabled or enabled.
    /// </summary>
    void DisableControls()
    {
        RightToForget_Button.IsEnabled = false;
        PersonalData_Button.IsEnabled = false;
        Logout_Button.IsEnabled = false;
        OrderHistory_Button.IsEnabled = false;
        PrivacyPolicy_Button.IsEnabled = false;
        UserTerms_Button.IsEnabled = false;
        OurHistory_Button.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;

    }

    void EnableControls()
    {
        RightToForget_Button.IsEnabled = true;
        PersonalData_Button.IsEnabled = true;
        Logout_Button.IsEnabled = true;
        OrderHistory_Button.IsEnabled = true;
        PrivacyPolicy_Button.IsEnabled = true;
        UserTerms_Button.IsEnabled = true;
        OurHistory_Button.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }

    void PersonalData_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();

        Utils.NavigateToPage("ProfilePersonalDataPage");
    }

    /// <summary>
    /// Unlike the navigation handlers, logout shows no overlay and only disables the controls. It
    /// re-enables them itself if the user does not confirm.
    /// </summary>
    async void LogoutButton_Tapped(object sender, TappedEventArgs e)
    {
        DisableControls();

        var popup = new ChoicePopUp(SelsaRio.Resources.Localization.AppResources.PopUp_Logout_Title, 
                                    SelsaRio.Resources.Localization.AppResources.PopUp_Logout_Description);

        var result = await this.ShowPopupAsync(popup);

        if (result is bool option)
        {
            if (option)
            {
                ApplicationManager.Instance.UserLogout();
                await Utils.NavigateToPage("LoginSignUpPage");
                // The early return skips EnableControls, so the controls stay disabled while the
                // app leaves for the login page.
                return;
            }
        }

        EnableControls();
    }

    async void RightToForget_Tapped(object sender, TappedEventArgs e)
    {
        // Disabling the controls before the popup opens stops a second tap from starting another
        // confirmation while the first is still awaited.
        DisableControls();
        await RightToForget();
    }

    async void OrderHistory_Tapped(object sender, TappedEventArgs e)
    {
        // The overlay and the disabled controls stay in place after navigation. They are cleared
        // only when OnAppearing runs on this page again.
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("ProfileOrderHistoryPage");
    }

    async void PrivacyPolicy_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("ProfilePrivacyPolicyPage");
    }

    async void UserTerms_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();

        await Utils.NavigateToPage("ProfileUserTermsPage");
    }

    async void OurHistory_Tapped(object sender, TappedEventArgs e)
    {
        EnableLoadingOverlay();
        DisableControls();
        await Utils.NavigateToPage("ProfileOurHistoryPage");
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

    /// <summary>
    /// Turning the overlay off here means that returning from any page opened by these handlers
    /// finds the controls usable again.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        TurnOffLoadingOverlay();
    }

    public ProfileMainPage()
	{
		InitializeComponent();
	}
}
