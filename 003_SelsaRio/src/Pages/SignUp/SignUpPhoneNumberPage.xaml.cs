/*
 * Collects a phone number during sign-up, checks it as a Portuguese number and routes on whether a
 * loyalty card already exists for it. The Next button and entry completion both show the loading
 * overlay, then run the validation. The overlay is cleared after a failed check, after navigation,
 * and each time the page appears. The normalized number is kept in a static property that other
 * code can read.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Views;
using System;
using System.Threading.Tasks;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.SignUp;

public partial class SignUpPhoneNumberPage : ContentPage
{
    public static string UserPhoneNumber { get; set; }

    public SignUpPhoneNumberPage()
    {
        InitializeComponent();
    }

    private async Task ValidatePhoneNumber()
    {
        // On failure the popup is shown and the overlay is cleared so the user can correct the
        // entry.
        if (!UnifiedUtils.ValidatePortuguesePhoneNumber(PhoneNumberEntry.Text))
        {
            this.ShowPopup(new AlertPopUp(AppResources.Alert_InvalidPhoneNumber_Title, AppResources.Alert_InvalidPhoneNumber_Message, AppResources.General_Close));
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
            return;
        }

        // Strips the country prefix and the mask spaces, so "+351 912 345 678" or "912 345 678"
        // becomes "912345678".
        UserPhoneNumber = PhoneNumberEntry.Text.Replace("+351 ", "");
        UserPhoneNumber = UserPhoneNumber.Replace(" ", "");

        // The card lookup runs on a worker thread so the UI, with its spinner, stays responsive.
        var card = await Task.Run(() => ApplicationManager.Instance.LoyaltyManager.GetCardForPhone(UserPhoneNumber));
        
        // A non-blank card means the number is already registered, so sign-up is refused through
        // the error page.
        if (!string.IsNullOrWhiteSpace(card))
        {
            AppLoginSignUpMainsPages.LoginSignUpPage.IsLogin = false;
            await Utils.NavigateToPage("PhoneNumberErrorPage");
        }
        else
        {
            await Utils.NavigateToPage("SignUpPage");
        }

		Dispatcher.Dispatch(TurnOffLoadingOverlay);
	}

    private void EnableLoadingOverlay()
    {
        PhoneNumberEntry.IsEnabled = false;
        ButtonNext.IsEnabled = false;



        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        Back_Arrow_Button.IsEnabled = false;
    }

    private void TurnOffLoadingOverlay()
    {
        ButtonNext.IsEnabled = true;
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        PhoneNumberEntry.IsEnabled = true;



        Back_Arrow_Button.IsEnabled = true;
    }

    /// <summary>
    /// Moves the cursor to the end after every text change.
    /// </summary>
    private void PhoneNumberEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        (sender as Entry).CursorPosition = (sender as Entry).Text.Length;
    }

    private async void PhoneNumber_OnEntryCompleted(object sender, EventArgs e)
    {
        EnableLoadingOverlay();

        await ValidatePhoneNumber();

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
        await ValidatePhoneNumber();
    }

    protected override void OnAppearing()
    {
		base.OnAppearing();
		// Clears any overlay left on by an earlier navigation, such as the back arrow, which never
		// turns it off itself.
		TurnOffLoadingOverlay();

        // The mask behavior is added on the first appearance only; the mask groups the digits as
        // 3-3-3, which is 11 characters and matches MaxLength.
        if (!PhoneNumberEntry.Behaviors.OfType<MaskedBehavior>().Any())
            PhoneNumberEntry.Behaviors.Add(new MaskedBehavior()
            {
                Mask = "XXX XXX XXX"
            });
    }
}
