/*
 * Confirms a successful payment; closing it looks up the store's online payment method and
 * navigates to the order-success page with that method before dismissing itself.
 */
using SelsaRio.Core;
using RestaurantApp.Model;

namespace SelsaRio.Pages.PopUps;

public partial class PaymentSuccessfulPopUp
{
	public PaymentSuccessfulPopUp()
	{
		InitializeComponent();
		BindingContext = this;
	}

	private void ButtonClosePopup_Clicked(object sender, EventArgs e)
	{
		ButtonClosePopup.IsEnabled = false;

		// Yields null when PaymentMethods is null or has no ONLINE entry; the "!" below only
		// silences the compiler, so null still reaches the page.
		var onlinePaymentMethod = ApplicationManager.Store.PaymentMethods?.FirstOrDefault(query => query.MethodType == PaymentMethodStore.PayMethodType.ONLINE);

		Dictionary<string, object> @params = new()
		{
			{ "ChosenPaymentMethod", onlinePaymentMethod! },
		};

		Utils.NavigateToPage("OrderSuccessfulPage", @params, false, false);
		Close();

		ButtonClosePopup.IsEnabled = true;
	}
}
