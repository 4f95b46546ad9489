/*
 * Collects the password for a phone number passed in by navigation and logs in with it. The login
 * call runs off the UI thread, and success navigates to the highlights page. A loading overlay
 * locks the page's controls while each login or navigation is in progress. Every exit path of the
 * submit step, and every later appearance of the page, takes the overlay down again.
 */
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using System.Threading.Tasks;
using Microsoft.Maui.Layouts;
using SelsaRio.Pages.PopUps;

namespace SelsaRio.Pages;

[QueryProperty(nameof(UserPhoneNumber), nameof(UserPhoneNumber))]
public partial class LoginPasswordPage : ContentPage
{
    /// <summary>
    /// Set by Shell from the navigation query key of the same name, then reused for the login call
    /// and handed on to password recovery.
    /// </summary>
    public string UserPhoneNumber { get; set; }

	private async Task SubmitPassword()
    {
        // Blank or whitespace-only input never reaches the login call; the entry is cleared and
        // the overlay removed so the user can retry.
        if (string.IsNullOrWhiteSpace(PasswordEntry.Text) || PasswordEntry.Text.Length == 0)
        {
            PasswordEntry.Text = "";
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_InvalidPassword_Message, AppResources.General_Ok));

            Dispatcher.Dispatch(TurnOffLoadingOverlay);

            return;
        }

        bool isSuccess = false;
        // Runs on the thread pool so the spinner keeps animating; the result comes back through
        // the captured local.
        await Task.Run(() => isSuccess = ApplicationManager.Instance.LoyaltyManager.Login(UserPhoneNumber, PasswordEntry.Text));

        if (!isSuccess)
        {
            PasswordEntry.Text = "";
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_InvalidPassword_Message, AppResources.General_Ok));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);

            return;
        }
        // The overlay is dropped only after navigation finishes, so controls stay locked until
        // then.
        await Utils.NavigateToPage("HighlightsPage");

        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    private void EnableLoadingOverlay()
    {
        // The entry is locked too, so its enter key cannot start a second login meanwhile.
        PasswordEntry.IsEnabled = false;
        ButtonLogin.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        Back_Arrow_Button.IsEnabled = false;
    }

    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        Back_Arrow_Button.IsEnabled = true;
        ButtonLogin.IsEnabled = true;
        PasswordEntry.IsEnabled = true;
    }

    /// <summary>
    /// The overlay is left on here; OnAppearing removes it if this page is shown again.
    /// </summary>
    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("..");
    }

    private async void ButtonLogin_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await SubmitPassword();
    }

    private void SeePassword_Button_Clicked(object sender, EventArgs e)
    {
        if (PasswordEntry.IsPassword)
        {
            PasswordEntry.IsPassword = false;
        }
        else
        {
            PasswordEntry.IsPassword = true;
        }
    }

    private async void ForgotPassword_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();

        var navigationParameters = new Dictionary<string, object>
        {
            { "UserPhoneNumber", UserPhoneNumber }
        };
        await Utils.NavigateToPage("PasswordRecoveryCodePage", navigationParameters);
    }

    private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    private async void PasswordEntry_OnEntryCompleted(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await SubmitPassword();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Navigation handlers leave the overlay on when leaving, so it is cleared each time the
        // page reappears.
        TurnOffLoadingOverlay();
    }

    public LoginPasswordPage()
	{
		InitializeComponent();
    }
}
