/*
 * Runs the sign-up step where the user enters a four-digit SMS code. On load, the page asks the
 * loyalty manager on a background thread for a validation code for the phone number kept by
 * SignUpPhoneNumberPage, and stores it in ValidationCode. The Next button and the entry's
 * Completed event both show the loading overlay, then compare the typed text with that code. A
 * match navigates to the password page and a mismatch shows an error popup. Resend repeats the
 * lookup and replaces the stored code, and both submit and resend end by hiding the overlay.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;

namespace SelsaRio.Pages;

public partial class SignUpCodePage : ContentPage
{
    /// <summary>
    /// Holds the code from UsersExist's out parameter. It is null until the lookup started on load
    /// finishes, so any submit before then fails the comparison.
    /// </summary>
    public string ValidationCode { get; set; }

    public SignUpCodePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only the out code is kept here. The bool returned by UsersExist is not checked on this path,
    /// unlike in ResendCode.
    /// </summary>
    private async void SendSMSCode(string phoneNumber)
    {
        var number = SignUp.SignUpPhoneNumberPage.UserPhoneNumber;

        string? validationCode = null;

        // UsersExist is called synchronously, so Task.Run keeps the call off the UI thread.
        await Task.Run(() =>
        {
            ApplicationManager.Instance.LoyaltyManager.UsersExist(number, out validationCode);
        });

        ValidationCode = validationCode;
    }

    private async Task SubmitCode()
    {
        // The text must be exactly four characters: "1234" goes on to the comparison, while "123"
        // gets the popup.
        if (string.IsNullOrWhiteSpace(SMSCodeEntry.Text) || SMSCodeEntry.Text.Length != 4)
        {
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_InvalidSMSCode_Message, AppResources.General_Ok));
            return;
        }

        if (SMSCodeEntry.Text != ValidationCode)
        {
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_InvalidSMSCode_Message, AppResources.General_Ok));
            // Clears the wrong code so the user retypes it from scratch.
            SMSCodeEntry.Text = "";

            // fix de un bug del maui que no escribe en el entry
            SMSCodeEntry.IsEnabled = false;
            SMSCodeEntry.IsEnabled = true;
            return;
        }

        // The overlay is hidden only after navigation, so the controls stay disabled during the
        // transition.
        await Utils.NavigateToPage("SignUpPasswordPage");

        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    private async Task ResendCode()
    {
        bool userExists = false;
        string validationCode = "";

        await Task.Run(() =>
        {
            userExists = ApplicationManager.Instance.LoyaltyManager.UsersExist(SignUp.SignUpPhoneNumberPage.UserPhoneNumber, out validationCode);
        });

        // Rejects the resend if the number already belongs to a user or no code came back. The
        // previous ValidationCode is then left unchanged.
        if (userExists || string.IsNullOrWhiteSpace(validationCode))
        {
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_ResendSMSCodeError_Message, AppResources.General_Ok));
            return;
        }


        ValidationCode = validationCode;

       Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    private void EnableLoadingOverlay()
    {
        SMSCodeEntry.IsEnabled = false;
        ButtonNext.IsEnabled = false;
        ResendCode_Button.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;

        // fix de un bug del maui que no escribe en el entry
        SMSCodeEntry.IsEnabled = false;
    }

    private void TurnOffLoadingOverlay()
    {
        SMSCodeEntry.IsEnabled = true;
        ButtonNext.IsEnabled = true;
        ResendCode_Button.IsEnabled = true;
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        SendSMSCode(SignUp.SignUpPhoneNumberPage.UserPhoneNumber);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resets the overlay each time the page shows, which also re-enables the controls after
        // the back arrow, since that handler never hides the overlay.
        TurnOffLoadingOverlay();
    }

    private void SMSCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // This only toggles Next on empty or non-empty text; the length rule is enforced in
        // SubmitCode.
        if (SMSCodeEntry.Text.Length > 0)
            ButtonNext.IsEnabled = true;
        else
            ButtonNext.IsEnabled = false;
    }

    private async void SMSCodeEntry_OnEntryCompleted(System.Object sender, System.EventArgs e)
    {
        EnableLoadingOverlay();
        await SubmitCode();
    }

    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        Back_Arrow_Button.IsEnabled = false;
        await Utils.NavigateToPage("..");
    }

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await SubmitCode();
    }

    private async void ResendCode_Button_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await ResendCode();
    }
}
