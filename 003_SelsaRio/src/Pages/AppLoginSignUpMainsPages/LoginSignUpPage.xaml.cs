/*
 * Entry page where the user picks login or sign-up. Each button disables both buttons, shows the
 * loading indicator, records the choice in the static IsLogin flag and navigates to the matching
 * phone-number page. OnAppearing re-enables the controls when the page is shown again.
 */
using SelsaRio.Core;
using SelsaRio.Resources.Localization;

namespace SelsaRio.Pages.AppLoginSignUpMainsPages;

public partial class LoginSignUpPage : ContentPage
{
    /// <summary>
    /// new() yields false, so the flag reads as sign-up until a button sets it.
    /// </summary>
    public static bool IsLogin { get; set; } = new();

    public LoginSignUpPage()
    {
        InitializeComponent();
    }

    void EnablePageControls()
    {
        Button_Login.IsEnabled = true;
        Button_SignUp.IsEnabled = true;

        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
    }

    void DisablePageControls()
    {
        Button_Login.IsEnabled = false;
        Button_SignUp.IsEnabled = false;

        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }


    private async void ButtonLogin_Clicked(object sender, EventArgs e)
    {
        DisablePageControls();
        IsLogin = true;
        await Utils.NavigateToPage("LoginPhoneNumberPage");
    }
    private async void ButtonSignUp_Clicked(object sender, EventArgs e)
    {
        DisablePageControls();
        IsLogin = false;
        await Utils.NavigateToPage("SignUpPhoneNumberPage");
    }

    #region OnAppearing / OnBackButtonPressed

    protected override void OnAppearing()
    {
        base.OnAppearing();
        EnablePageControls();
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the back button does not leave this page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    #endregion

}
