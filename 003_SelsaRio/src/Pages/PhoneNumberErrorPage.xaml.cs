/*
 * Explains a phone-number mismatch and offers the other flow: if the shared
 * LoginSignUpPage.IsLogin flag is true, the number is unregistered and the button leads to
 * sign-up; otherwise it already exists and leads to login. The constructor sets the texts once,
 * click handlers disable the controls before navigating, and OnAppearing re-enables them.
 */
using SelsaRio.Core;
using SelsaRio.Pages.AppLoginSignUpMainsPages;
using SelsaRio.Resources.Localization;

namespace SelsaRio.Pages;

public partial class PhoneNumberErrorPage : ContentPage
{
    // * Methods

    private void SetupPageProperties()
    {
        // The flag is read here only during construction, so an instance keeps these texts.
        if (LoginSignUpPage.IsLogin == true)
        {
            ErrorTitle_Label.Text = AppResources.PhoneNumberErrorPage_NumberNotRegistered;
            ErrorMessage_Label.Text = AppResources.PhoneNumberErrorPage_NumberNotRegisteredMessage;
            Button_ErrorNext.Text = AppResources.PhoneNumberErrorPage_GoToSignUp;
        }
        else
        {
            ErrorTitle_Label.Text = AppResources.PhoneNumberErrorPage_NumberAlreadyExists;
            ErrorMessage_Label.Text = AppResources.PhoneNumberErrorPage_NumberExistsMessage;
            Button_ErrorNext.Text = AppResources.PhoneNumberErrorPage_GoToLogin;
        }
    }

    // * Shared Methods

    private void DisablePageControls()
    {
        Button_ErrorNext.IsEnabled = false;
        Back_Arrow_Button.IsEnabled = false;
    }
    private void EnablePageControls()
    {
        Button_ErrorNext.IsEnabled = true;
        Back_Arrow_Button.IsEnabled = true;
    }

    // * Events

    private void BackArrow_Clicked(object sender, EventArgs e)
    {
        DisablePageControls();
        Utils.NavigateToPage("..", null, false, false);
    }

    private void ButtonErrorNext_Clicked(object sender, EventArgs e)
    {
        // Disabling first keeps a second tap from starting another navigation.
        DisablePageControls();

        if (LoginSignUpPage.IsLogin == true)
        {
            Utils.NavigateToPage("SignUpPage", null, false, false);
        }
        else
        {
            Utils.NavigateToPage("LoginPhoneNumberPage", null, false, false);
        }
    }

    // * Inherited Methods

    // Override OnAppearing
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Runs on every appearance, so controls disabled by an earlier click work again when the
        // user comes back.
        EnablePageControls();
    }

    public PhoneNumberErrorPage()
    {
        InitializeComponent();

        SetupPageProperties();
    }
}
