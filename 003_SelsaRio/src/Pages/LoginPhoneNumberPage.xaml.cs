/*
 * Handles a login step where the user enters a phone number. Next or the entry's Completed event
 * turns on a loading overlay that disables the inputs, then CheckPhoneNumber validates the number
 * and looks up a loyalty card for it. With a card the user goes to the password page with the
 * number as a navigation parameter; without one the number is stored in static properties and the
 * error page is shown. OnAppearing resets the overlay and attaches the input mask once.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Pages.SignUp;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Views;
using WinRestBooking.Unified;

namespace SelsaRio.Pages;

public partial class LoginPhoneNumberPage : ContentPage
{
    private async Task CheckPhoneNumber()
    {
        if (!UnifiedUtils.ValidatePortuguesePhoneNumber(PhoneNumberEntry.Text))
        {
            // On an invalid number the overlay is switched off so the user can edit and retry.
            this.ShowPopup(new AlertPopUp(AppResources.Alert_InvalidPhoneNumber_Title, AppResources.Alert_InvalidPhoneNumber_Message, AppResources.General_Close));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
        }
        else
        {
            // For example "+351 912 345 678" becomes "912345678".
            var userPhone = PhoneNumberEntry.Text.Replace("+351 ", "").Replace(" ", "");

            var cardId = ApplicationManager.Instance.LoyaltyManager.GetCardForPhone(userPhone);

            if (!string.IsNullOrWhiteSpace(cardId))
            {
                var navigationParameters = new Dictionary<string, object>
                {
                    { "UserPhoneNumber", userPhone }
                };
                await Utils.NavigateToPage(nameof(LoginPasswordPage), navigationParameters);
                Dispatcher.Dispatch(TurnOffLoadingOverlay);
            }
            else
            {
                // The no-card path passes the number and the login flag through static properties
                // instead of navigation parameters.
                SignUpPhoneNumberPage.UserPhoneNumber = userPhone;
                AppLoginSignUpMainsPages.LoginSignUpPage.IsLogin = true;
                await Utils.NavigateToPage(nameof(PhoneNumberErrorPage));
                Dispatcher.Dispatch(TurnOffLoadingOverlay);
            }
        }
    }

    private void EnableLoadingOverlay()
    {
        PhoneNumberEntry.IsEnabled = false;
        ButtonNext.IsEnabled = false;
        Back_Arrow_Button.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    private void TurnOffLoadingOverlay()
    {
        PhoneNumberEntry.IsEnabled = true;
        Back_Arrow_Button.IsEnabled = true;
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        ButtonNext.IsEnabled = true;
    }

    /// <summary>
    /// Moves the cursor to the end after every text change, such as when the mask rewrites the
    /// text.
    /// </summary>
    private void PhoneNumberEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        (sender as Entry).CursorPosition = (sender as Entry).Text.Length;
    }

    private async void PhoneNumber_OnEntryCompleted(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await CheckPhoneNumber();
    }

    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        // Back never turns the overlay off here; OnAppearing does if the page is shown again.
        await Utils.NavigateToPage("..");
    }

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        EnableLoadingOverlay();
        await CheckPhoneNumber();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        TurnOffLoadingOverlay();

        // OnAppearing runs on every return to the page, so the MaskedBehavior is added only when
        // the entry has none yet.
        if (!PhoneNumberEntry.Behaviors.OfType<MaskedBehavior>().Any())
            PhoneNumberEntry.Behaviors.Add(new MaskedBehavior { Mask = "XXX XXX XXX" });
    }


    public LoginPhoneNumberPage()
    {
        InitializeComponent();
    }
}
