/*
 * Start-up page that registers the navigation routes for the app's pages. It then checks the
 * application manager, the minimum app version and the stored login before sending the user on.
 * The Loaded handler registers routes and runs this start-up check the first time, and after that
 * each OnAppearing repeats the check. Any step of the check that throws shows an error popup with
 * its own error code and stops, so later steps run only when earlier ones succeed.
 */
using SelsaRio.Core;
using SelsaRio.Pages;
using SelsaRio.Pages.AppLoginSignUpMainsPages;
using SelsaRio.Pages.Card;
using SelsaRio.Pages.Coupons;
using SelsaRio.Pages.Home;
using SelsaRio.Pages.Order;
using SelsaRio.Pages.PopUps;
using SelsaRio.Pages.Profile;
using SelsaRio.Pages.SignUp;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;


namespace SelsaRio;

public partial class MainPage : ContentPage {
    private string _deviceToken;
    public MainPage() {
        InitializeComponent();
    }


    /// <summary>
    /// Maps each route name to its page type so that navigation by name, such as "HighlightsPage"
    /// in InitializeApplication, can resolve it. This runs on every Loaded event, before the
    /// start-up check.
    /// </summary>
    private void RegisterPageRouting() {
        Routing.RegisterRoute("HighlightsPage", typeof(HighlightsPage));
        Routing.RegisterRoute("PhoneNumberErrorPage", typeof(PhoneNumberErrorPage));
        Routing.RegisterRoute("LoginPhoneNumberPage", typeof(LoginPhoneNumberPage));
        Routing.RegisterRoute("LoginPasswordPage", typeof(LoginPasswordPage));
        Routing.RegisterRoute("LoginSignUpPage", typeof(LoginSignUpPage));
        Routing.RegisterRoute("PasswordRecoveryCodePage", typeof(PasswordRecoveryCodePage));
        Routing.RegisterRoute("PasswordRecoveryPasswordPage", typeof(PasswordRecoveryPasswordPage));
        Routing.RegisterRoute("SignUpPage", typeof(SignUpPage));
        Routing.RegisterRoute("SignUpPhoneNumberPage", typeof(SignUpPhoneNumberPage));
        Routing.RegisterRoute("SignUpCodePage", typeof(SignUpCodePage));
        Routing.RegisterRoute("SignUpPasswordPage", typeof(SignUpPasswordPage));
        Routing.RegisterRoute("SignUpSuccessful", typeof(SignUpSuccessful));
        Routing.RegisterRoute("TermsAndConditionsPage", typeof(TermsAndConditionsPage));
        Routing.RegisterRoute("ProfileMainPage", typeof(ProfileMainPage));
        Routing.RegisterRoute("ProfileUserTermsPage", typeof(ProfileUserTermsPage));
        Routing.RegisterRoute("ProfilePrivacyPolicyPage", typeof(ProfilePrivacyPolicyPage));
        Routing.RegisterRoute("ProfilePersonalDataPage", typeof(ProfilePersonalDataPage));
        Routing.RegisterRoute("ProfileOrderHistoryPage", typeof(ProfileOrderHistoryPage));
        Routing.RegisterRoute("ProfileOurHistoryPage", typeof(ProfileOurHistoryPage));
        Routing.RegisterRoute("CardMainPage", typeof(CardMainPage));
        Routing.RegisterRoute("CardBalancePage", typeof(CardBalancePage));
        Routing.RegisterRoute("CardTransactionsPage", typeof(CardTransactionsPage));
        Routing.RegisterRoute("HomeNotificationsPage", typeof(HomeNotificationsPage));
        Routing.RegisterRoute("HomeRatingPage", typeof(HomeRatingPage));
        Routing.RegisterRoute("HighlightsInfoPage", typeof(HighlightsInfoPage));
        Routing.RegisterRoute("OrdersMapPage", typeof(OrdersMapPage));
        Routing.RegisterRoute("OrderMainPage", typeof(OrderMainPage));
        Routing.RegisterRoute("OrderChosenMenuPage", typeof(OrderChosenMenuPage));
        Routing.RegisterRoute("OrderSummaryPage", typeof(OrderSummaryPage));
        Routing.RegisterRoute("OrderSuccessfulPage", typeof(OrderSuccessfulPage));
        Routing.RegisterRoute("OrderFollowPage", typeof(OrderFollowPage));
        Routing.RegisterRoute("CouponsMainPage", typeof(CouponsMainPage));
        Routing.RegisterRoute("CouponDetailsPage", typeof(CouponDetailsPage));
        Routing.RegisterRoute("SibsCardPaymentPage", typeof(SibsCardPaymentPage));
        Routing.RegisterRoute("MBWayPaymentPage", typeof(MBWayPaymentPage));
   
    }


    /// <summary>
    /// Runs as async void from event handlers, so each step catches its own exceptions. It ends by
    /// navigating to HighlightsPage when logged in, otherwise to LoginSignUpPage.
    /// </summary>
    private async void InitializeApplication() {
        RestaurantApp.Manager.PlatformEnum platform = default;
        string updateApplicationMessage = "";

        try {
            // Reads the singleton only to force its creation; if that throws, the ErrorSP1 popup
            // is shown and nothing else runs.
            _ = ApplicationManager.Instance;
        }
        catch (Exception) {
            this.ShowPopup(new AlertPopUp(AppResources.ErrorSP1, AppResources.Communication_Error_message, AppResources.General_Ok));
            return;
        }

        try {
            // The platform is fixed to Android here, so the version check and the update message
            // always use the Android values.
            platform = RestaurantApp.Manager.PlatformEnum.ANDROID;
            updateApplicationMessage = AppResources.Error_UpdateAvailable_Android_Message;

            // When this check fails, the update popup is awaited so the user sees it before being
            // sent to the store, and start-up stops without attempting a login.
            if (!ApplicationManager.Instance.AppValidateMinVersion(platform))
            {
                await this.ShowPopupAsync(new AlertPopUp("Atualização", updateApplicationMessage, "OK"));
                MAUIUtils.MAUIUtils.RedirectToAppStore();
                return;
            }
        }
        catch (Exception) {
            this.ShowPopup(new AlertPopUp(AppResources.ErrorSP2, AppResources.Communication_Error_message, AppResources.General_Ok));
            return;
        }

        bool isLogged = false;
        try {
            // A false result, not an exception, leads to LoginSignUpPage. Only this popup appends
            // the exception text to the message.
            isLogged = ApplicationManager.Instance.UserLogin(true, false);
        }
        catch (Exception ex) {
            this.ShowPopup(new AlertPopUp(AppResources.ErrorSP3, AppResources.Communication_Error_message + "  " + ex.Message, AppResources.General_Ok));
            return;
        }

        if(isLogged) {
            await Utils.NavigateToPage("HighlightsPage", null, false, true);
        }
        else {
            await Utils.NavigateToPage("LoginSignUpPage", null, false, true);
        }
    }

    /// <summary>
    /// Set after the first Loaded event; OnAppearing checks it so it repeats start-up only on later
    /// appearances, leaving the first run to ContentPage_Loaded.
    /// </summary>
    private bool isLoaded;

    private void ContentPage_Loaded(object sender, EventArgs e) {
        RegisterPageRouting();
        if (!isLoaded) {
            InitializeApplication();
        }

        isLoaded = true;
    }

    /// <summary>
    /// Coming back to this page after it has loaded reruns the whole version and login check and
    /// navigates again.
    /// </summary>
    protected override void OnAppearing() {
        base.OnAppearing();
        if (isLoaded) {
            InitializeApplication();
        }
    }
}
