/*
 * Places an MB WAY order for the current cart using a phone number entered on the page. The pay
 * button checks the number and then starts MBWayPayment. MBWayPayment looks up the MB WAY payment
 * method and validates the cart. It then hides the input controls and runs the order call on a
 * background task. A missing method, invalid cart, exception or non-Valid result shows the same
 * error popup. The back arrow pops two pages and goes to the order summary.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Cart;
using static RestaurantApp.Model.PaymentMethodStore;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Order;

public partial class MBWayPaymentPage : ContentPage
{
	/// <summary>
	/// Set to the current time on each payment attempt and passed to the order call.
	/// </summary>
	private DateTime OrderDateTime;

	public MBWayPaymentPage()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Runs on the UI thread as async void: an invalid cart is answered by Validate, not thrown,
    /// so it reaches the error popup. Only the order call itself is wrapped in try/catch.
    /// </summary>
    async void MBWayPayment()
    {
        var mbWayPayMethod = ApplicationManager.Store.PaymentMethods?.FirstOrDefault(query => query.MethodType == PayMethodType.MBWAY);
        ValidationResult opResult = ValidationResult.Invalid;

        OrderDateTime = DateTime.Now;

        if (mbWayPayMethod == null)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));

            return;
        }

        opResult = ApplicationManager.Instance.CurrentCart.Validate(false);

        if (opResult != ValidationResult.Valid)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));

            return;
        }

        opResult = ValidationResult.Invalid;

        // Hiding the pay button and back arrow while the order runs stops a second payment or
        // leaving the page mid-call; every failure path after this point restores them.
        Button_Pay.IsVisible = false;
        PhoneNumber_Layout.IsVisible = false;
        PhoneNumber_Label.IsVisible = false;
        WaitingForPaymentConfirmation_Label.IsVisible = true;
        BackArrow.IsVisible = false;

        try
        {
            // The order call runs off the UI thread; after the await, the popup and visibility
            // changes below run back on the calling context.
            await Task.Run(() =>
            {
                opResult = ApplicationManager.Instance.CurrentCart.OrderAndPayMBWAY(mbWayPayMethod, PhoneNumberEntry.Text, OrderDateTime);
            });
        }
        catch(Exception)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));

            Button_Pay.IsVisible = true;
            PhoneNumber_Layout.IsVisible = true;
            PhoneNumber_Label.IsVisible = true;
            WaitingForPaymentConfirmation_Label.IsVisible = false;
            BackArrow.IsVisible = true;

            return;
        }

        if (opResult != ValidationResult.Valid)
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));

            Button_Pay.IsVisible = true;
            PhoneNumber_Layout.IsVisible = true;
            PhoneNumber_Label.IsVisible = true;
            WaitingForPaymentConfirmation_Label.IsVisible = false;
            BackArrow.IsVisible = true;

            return;
        }

        // The cart is kept after a Valid result: the success page reads the order from it and then
        // empties it. A failed or thrown payment leaves the cart intact for a retry.
        this.ShowPopup(new PaymentSuccessfulPopUp());
    }

    private void BackArrow_Clicked(object sender, EventArgs e)
    {
        // The stack is copied first because RemovePage changes it; with four pages, indices 3 and
        // 2 are removed.
        var navigationStack = Shell.Current.Navigation.NavigationStack.ToArray();

        Shell.Current.Navigation.RemovePage(navigationStack[navigationStack.Count() - 1]);
        Shell.Current.Navigation.RemovePage(navigationStack[navigationStack.Count() - 2]);

        Utils.NavigateToPage("OrderSummaryPage");
    }

    private void Button_Pay_Clicked(object sender, EventArgs e)
    {
		// Disabling, unfocusing and re-enabling drops focus from the phone entry before the number
		// is checked.
		PhoneNumberEntry.IsEnabled = false;
		PhoneNumberEntry.Unfocus();
		PhoneNumberEntry.IsEnabled = true;

		if (UnifiedUtils.ValidatePortuguesePhoneNumber(PhoneNumberEntry.Text))
		{
            // Not awaited, since MBWayPayment is async void; the handler returns as soon as it
            // hits its first await.
            MBWayPayment();
        }
        else
        {
            this.ShowPopup(new AlertPopUp(AppResources.Alert_InvalidPhoneNumber_Title, AppResources.Alert_InvalidPhoneNumber_Message, AppResources.General_Close));
        }
    }
}
