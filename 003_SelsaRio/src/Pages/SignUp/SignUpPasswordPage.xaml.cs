/*
 * Final step of a sign-up flow: the user enters a password twice, and once both entries match and
 * are non-empty the page registers the account and moves to the success page. The password goes
 * into a static property. RegisterUser combines it with static values held by SignUpPage and
 * SignUpPhoneNumberPage. It then calls ApplicationManager on a background thread. While validation
 * and registration run, a loading overlay locks the controls, and each normal return path
 * dispatches its removal.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Model;
using RestaurantApp.Model.UserLogin;
using Utils = SelsaRio.Core.Utils;

namespace SelsaRio.Pages.SignUp;

public partial class SignUpPasswordPage : ContentPage
{
    /// <summary>
    /// Static so it outlives this page instance; it is assigned only after both entries match, just
    /// before RegisterUser reads it.
    /// </summary>
    public static string UserPassword { get; set; }

    public SignUpPasswordPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// An empty password just restores the controls with no message, while a mismatch shows an
    /// alert first; neither path calls RegisterUser.
    /// </summary>
    private async Task ValidatePassword()
    {
        if (string.IsNullOrEmpty(PasswordEntry.Text))
        {
            ButtonNext.IsEnabled = true;
            // Dispatch queues the overlay reset onto the UI thread rather than running it inline.
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }
        if (PasswordEntry.Text != ConfirmPasswordEntry.Text)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.SignUpPage_PasswordsDontMatch,
                AppResources.General_Ok));
            ButtonNext.IsEnabled = true;
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }
        UserPassword = PasswordEntry.Text;
        await RegisterUser();
    }
    
    /// <summary>
    /// Locks both entries, both visibility toggles, Back and Next, so the form cannot change or be
    /// resubmitted while work is in progress.
    /// </summary>
    private void EnableLoadingOverlay()
    {
        Back_Arrow_Button.IsEnabled = false;
        ButtonNext.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        PasswordEntry.IsEnabled = false;
        ConfirmPasswordEntry.IsEnabled = false;
        SeePassword_Button.IsEnabled = false;
        SeeConfirmPassword_Button.IsEnabled = false;
    }
    
    private void TurnOffLoadingOverlay()
    {
        PasswordEntry.IsEnabled = true;
        ConfirmPasswordEntry.IsEnabled = true;
        ButtonNext.IsEnabled = true;
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        Back_Arrow_Button.IsEnabled = true;
        SeePassword_Button.IsEnabled = true;
        SeeConfirmPassword_Button.IsEnabled = true;
    }


    public async Task RegisterUser()
    {
        UserRegisterResult result = UserRegisterResult.UnknownError;
        // UserRegister returns its result synchronously, so Task.Run keeps that blocking call off
        // the UI thread; the phone number fills Username, LoyaltyCard and PhoneNumber alike.
        await Task.Run(() =>
        {
            result = ApplicationManager.Instance.UserRegister(new UserLoginRegister
            {
                Username = SignUpPhoneNumberPage.UserPhoneNumber,
                Name = SignUpPage.SignUp_Name,
                Email = SignUpPage.SignUp_Email,
                TaxID = SignUpPage.SignUp_Nif,
                LoyaltyCard = SignUpPhoneNumberPage.UserPhoneNumber,
                Password = UserPassword,
                PhoneNumber = SignUpPhoneNumberPage.UserPhoneNumber,
                Birthdate = SignUpPage.SignUp_Date
            });
        });
        // Every outcome other than Success shows the same generic sign-up error and leaves the
        // user on this page to retry.
        if (result != UserRegisterResult.Success)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle,
                AppResources.TermsPage_SignUpError_Message, AppResources.General_Ok));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }

        await Utils.NavigateToPage("SignUpSuccessful", null, false, true);
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    /// <summary>
    /// Clears any overlay left on, for example by BackArrow_Clicked, which turns it on but never
    /// off itself.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        TurnOffLoadingOverlay();
    }


    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await Utils.NavigateToPage("..", null, false, false);
    }

    /// <summary>
    /// Flips masking of the password entry between hidden and visible text.
    /// </summary>
    private void SeePassword_Button_Clicked(object sender, EventArgs e)
    {
        SeePassword_Button.IsEnabled = false;
        if (PasswordEntry.IsPassword)
            PasswordEntry.IsPassword = false;

        else
            PasswordEntry.IsPassword = true;
        SeePassword_Button.IsEnabled = true;
    }
    private void SeeConfirmPassword_Button_Clicked(object sender, EventArgs e)
    {
        SeeConfirmPassword_Button.IsEnabled = false;
        if (ConfirmPasswordEntry.IsPassword)
            ConfirmPasswordEntry.IsPassword = false;

        else
            ConfirmPasswordEntry.IsPassword = true;
        SeeConfirmPassword_Button.IsEnabled = true;
    }

    /// <summary>
    /// Completing the confirm entry follows the same path as tapping Next.
    /// </summary>
    private async void ConfirmPasswordEntry_OnEntryCompleted(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await ValidatePassword();
    }

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await ValidatePassword();
    }
}
