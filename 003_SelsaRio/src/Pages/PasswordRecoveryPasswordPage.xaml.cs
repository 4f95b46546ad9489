/*
 * Final step of password recovery: the page gets a recovery code and phone number through
 * navigation query parameters and checks that both password entries match. It then sends the code
 * and new password to the loyalty manager on a background thread. A loading overlay disables the
 * buttons while this runs, and each of the three outcomes turns it off through the dispatcher.
 * Success shows a confirmation and goes to the highlights page, while a mismatch or failure shows
 * an error popup and stays here.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Loyalty;

namespace SelsaRio.Pages;

[QueryProperty(nameof(CodePassword), "CodePassword")]
[QueryProperty(nameof(UserPhoneNumber), "UserPhoneNumber")]

public partial class PasswordRecoveryPasswordPage : ContentPage
{
    /// <summary>
    /// Set from the "CodePassword" query parameter and sent to ChangePassword as the recovery code.
    /// </summary>
    public string CodePassword { get; set; }
    public string UserPhoneNumber { get; set; }

    private async void ChangePasswordAsync()
    {
        ChangePasswordResult? result = ChangePasswordResult.GeneralError;

        // Popup de erro ao nao coincidirem as palavras-passe
        if (PasswordEntry.Text != ConfirmPasswordEntry.Text)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.PasswordRecoveryPage_NoMatchMessage, AppResources.General_Ok));
            // ButtonNext_Clicked switched the overlay on before this ran, so every early return
            // has to switch it off again to re-enable the buttons.
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;

        }

            // Keeps the blocking call off the UI thread. If LoyaltyManager is null, the ?. call
            // leaves result null, and the check below treats that as an error just like
            // GeneralError.
            await Task.Run(() =>
            {
                // O codigo de recuperacao da palavra-passe e a nova palavra-passe
                result = ApplicationManager.Instance.LoyaltyManager?.ChangePassword(CodePassword, PasswordEntry.Text);
            });

        // Popup de erro ao falhar a alteracao da palavra-passe 
        if (!result.HasValue || result == ChangePasswordResult.GeneralError)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PasswordRecovery_PasswordChangeError, AppResources.General_Ok));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;

        }

        // Popup de palavra-passe alterada com sucesso
        this.ShowPopup(new AlertPopUp(AppResources.Alert_PasswordRecovery_ChangePasswordTitle,AppResources.Alert_PasswordRecovery_Success, AppResources.General_Ok));

        // Navega para a pagina de destaques
        Utils.NavigateToPage("HighlightsPage");

        // Runs even after navigation has started, so the buttons are never left disabled.
        Dispatcher.Dispatch(TurnOffLoadingOverlay);

    }

    /// <summary>
    /// Blocks repeat submits and navigation while work runs; TurnOffLoadingOverlay undoes each of
    /// these steps.
    /// </summary>
    private void EnableLoadingOverlay()
    {
        // Coloca os botoes desativados
        Back_Arrow_Button.IsEnabled = false;
        SeePassword_Button.IsEnabled = false;
        SeeConfirmPassword_Button.IsEnabled = false;
        ButtonNext.IsEnabled = false;

        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    private void TurnOffLoadingOverlay()
    {
        Loading.IsRunning = false;
        Loading_Border.IsVisible = false;

        // Coloca os botoes ativados
        Back_Arrow_Button.IsEnabled = true;
        SeePassword_Button.IsEnabled = true;
        SeeConfirmPassword_Button.IsEnabled = true;
        ButtonNext.IsEnabled = true;
    }

    // ******************
    // Eventos dos botoes
    // ******************


    private void BackArrow_Clicked(object sender, EventArgs e)
    {
        // The overlay stays on while leaving; OnAppearing clears it if this page is shown again.
        EnableLoadingOverlay();
        Utils.NavigateToPage("..");


    }

    private void SeeConfirmPassword_Button_Clicked(object sender, EventArgs e)
    {
        // Switches between masked and plain text on each tap.
        if (ConfirmPasswordEntry.IsPassword)
        {
            ConfirmPasswordEntry.IsPassword = false;
        }
        else
        {
            ConfirmPasswordEntry.IsPassword = true;
        }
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

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // Called without awaiting, so this handler returns while the change is still running
        // behind the overlay.
        ChangePasswordAsync();
       
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Clears any overlay left on from an earlier navigation away from this page.
        TurnOffLoadingOverlay();
    }

    public PasswordRecoveryPasswordPage()
	{
		InitializeComponent();
	}
}
