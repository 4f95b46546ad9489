/*
 * Runs the code step of password recovery for the phone number given through navigation. On first
 * appearance it asks the loyalty service to text a reset code, the resend button asks for another,
 * and Next checks the typed code by logging in with phone number and code. Each server call runs
 * on a worker thread through Task.Run, and its result is shown in an alert popup. Each button
 * handler first locks the controls with EnableLoadingOverlay, and the async methods hand
 * TurnOffLoadingOverlay to the Dispatcher to unlock them. A correct code leads to
 * PasswordRecoveryPasswordPage with the number and code as parameters.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestaurantApp;
using Microsoft.Maui.Controls.StyleSheets;
namespace SelsaRio.Pages;

[QueryProperty(nameof(UserPhoneNumber), "UserPhoneNumber")]
public partial class PasswordRecoveryCodePage : ContentPage
{
    /// <summary>
    /// Filled by Shell from the "UserPhoneNumber" query parameter through the QueryProperty
    /// attribute, read by all three server calls and passed on to the next page.
    /// </summary>
    public string UserPhoneNumber { get; set; }

    /// <summary>
    /// Set once the page has asked for the code; coming back to the page asks for no other.
    /// </summary>
    bool CodeRequested { get; set; }

    /// <summary>
    /// The blocking SMS request runs off the UI thread; isSuccess is captured by the lambda and
    /// read once the await resumes.
    /// </summary>
    private async void SendResetPasswordCodeAsync()
    {
        bool isSuccess = false;

        await Task.Run(() =>
        {
            isSuccess = ApplicationManager.Instance.LoyaltyManager.UserResetPasswordSms(UserPhoneNumber);
        });

        if (!isSuccess)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PasswordRecovery_ResetPasswordFail, AppResources.General_Ok));
            return;
        }

        this.ShowPopup(new AlertPopUp(AppResources.Alert_PasswordRecovery_ResetPassword, AppResources.Alert_PasswordRecovery_InsertCode, AppResources.General_Ok));
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    /// <summary>
    /// Sends the same request as the first send but confirms with the code-resent text; both
    /// outcomes clear the overlay that the resend button turned on.
    /// </summary>
    private async void ReSendResetPasswordCodeAsync()
    {
        bool isSuccess = false;

        await Task.Run(() =>
        {
            isSuccess = ApplicationManager.Instance.LoyaltyManager.UserResetPasswordSms(UserPhoneNumber);
        });

        if (!isSuccess)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PasswordRecovery_ResetPasswordFail, AppResources.General_Ok));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }

        this.ShowPopup(new AlertPopUp(AppResources.Alert_PasswordRecovery_ResetPassword, AppResources.Alert_PasswordRecovery_CodeResend, AppResources.General_Ok));
        
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    private async void SubmitCodeAsync()
    {
        // An empty or whitespace-only code makes no server call and just unlocks the controls
        // again.
        if (string.IsNullOrWhiteSpace(SMSCodeEntry.Text) || SMSCodeEntry.Text.Length == 0)
        {
            TurnOffLoadingOverlay();
            return;
        }

        bool isSuccess = false;

        await Task.Run(() =>
        {
            isSuccess = ApplicationManager.Instance.LoyaltyManager.Login(UserPhoneNumber, SMSCodeEntry.Text);
        });

        if (!isSuccess)
        {
            // A rejected code empties the entry so the user types it again from scratch.
            SMSCodeEntry.Text = "";
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_InvalidSMSCode_Message, AppResources.General_Ok));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }

        // The accepted code goes on with the phone number; the next page reads them under these
        // two keys.
        var navigationParams = new Dictionary<string, object>
        {
            { "UserPhoneNumber", UserPhoneNumber },
            { "CodePassword", SMSCodeEntry.Text }
        };

        Utils.NavigateToPage("PasswordRecoveryPasswordPage", navigationParams);
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    /// <summary>
    /// Disables every input and shows the spinner, so no further tap can start another request
    /// while one runs; TurnOffLoadingOverlay reverses these same six settings.
    /// </summary>
    private void EnableLoadingOverlay()
    {
        SMSCodeEntry.IsEnabled = false;
        Back_Arrow_Button.IsEnabled = false;
        ButtonNext.IsEnabled = false;
        ResendCode_Button.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    private void TurnOffLoadingOverlay()
    {
        SMSCodeEntry.IsEnabled = true;
        Back_Arrow_Button.IsEnabled = true;
        ButtonNext.IsEnabled = true;
        ResendCode_Button.IsEnabled = true;
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
    }

    private void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // The overlay is not cleared here; OnAppearing turns it off whenever this page is shown.
        Utils.NavigateToPage("..");
    }

    private void ButtonNext_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // SubmitCodeAsync is async void, so this handler returns at once and the overlay stays on
        // until that method clears it.
        SubmitCodeAsync();
    }

    private void ResendCode_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        ReSendResetPasswordCodeAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // SendResetPasswordCodeAsync is async void and returns at its first await, so the overlay
        // below is cleared before the server has answered. The code is asked for on the first
        // appearance only; a new one is asked for with the resend button.
        if (!CodeRequested)
        {
            CodeRequested = true;
            SendResetPasswordCodeAsync();
        }
        TurnOffLoadingOverlay();
    }

    public PasswordRecoveryCodePage()
    {
        InitializeComponent();
    }
}
