/*
 * Shows the current cart as an order summary and drives checkout from it. Loading and every
 * CartChanged event rebuild the item list from OrderSummaryItemDataTemplate and recompute the
 * totals, which reach the view through bound properties because the page is its own binding
 * context. The Finalize button runs a two-stage flow guarded by the static AskUseCardBalance flag.
 * On the first tap it validates the cart with loyalty, may offer the card's money balance and the
 * tax number pop-up, then pays; a later tap while the flag stays set goes straight to payment.
 * Payment either opens the payment method pop-up or, when nothing is left to pay, orders with a
 * zero amount, and leaving through the menu buttons first asks whether to abandon a non-empty
 * cart.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using RestaurantApp;
using RestaurantApp.Cart;
using RestaurantApp.Model;
using System.ComponentModel;
using WinRestBooking.Unified;
using ApplicationManager = SelsaRio.Core.ApplicationManager;

namespace SelsaRio.Pages.Order
{
	public partial class OrderSummaryPage : ContentPage, INotifyPropertyChanged
	{
		#region Properties and Attributes

		/// <summary>
		/// Rebuilt on each load from the cart and raises no change notification, so ApplyData
		/// pushes it to the list view by assigning ItemsSource directly.
		/// </summary>
		public List<OrderSummaryItemDataTemplate> SummaryItems { get; set; }

		private string _RestaurantCity;
		public string RestaurantCity
		{
			get { return _RestaurantCity; }
			set { _RestaurantCity = value; OnPropertyChanged(nameof(RestaurantCity)); }
		}

		private string _RestaurantAddress;
		public string RestaurantAddress
		{
			get { return _RestaurantAddress; }
			set { _RestaurantAddress = value; OnPropertyChanged(nameof(RestaurantAddress)); }
		}

		private string _AvailableBalance;
		public string AvailableBalance
		{
			get { return _AvailableBalance; }
			set { _AvailableBalance = value; OnPropertyChanged(nameof(AvailableBalance)); }
		}


		public bool _FinalizeButtonIsEnabled = false;
		public bool FinalizeButtonIsEnabled
		{
			get { return _FinalizeButtonIsEnabled; }
			// Raises PropertyChanged only when the value actually changes, unlike the other
			// setters here.
			set { if (_FinalizeButtonIsEnabled != value) { _FinalizeButtonIsEnabled = value; OnPropertyChanged(nameof(FinalizeButtonIsEnabled)); } }
		}

		public bool FinalizeButtonIsVisible
		{
			// Computed on each read: false when there is no current cart, when the application is
			// flagged as disabled, or when the cart's store is closed.
			get { var isOpen = SelsaRio.Core.ApplicationManager.Instance.CurrentCart?.Store.isOpen ?? false; return !SelsaRio.Core.ApplicationManager.Application_Disable_Request && isOpen; }
		}

		public string _TotalCartPriceValueText = null;
		public string TotalCartPriceValueText
		{
			get { return _TotalCartPriceValueText; }
			set { _TotalCartPriceValueText = value; OnPropertyChanged(nameof(TotalCartPriceValueText)); }
		}

		public string _SubtotalValue = null;
		public string SubtotalValue
		{
			get { return _SubtotalValue; }
			set { _SubtotalValue = value; OnPropertyChanged(nameof(SubtotalValue)); }
		}

		public string _CardDiscountValue = null;
		public string CardDiscountValue
		{
			get { return _CardDiscountValue; }
			set { _CardDiscountValue = value; OnPropertyChanged(nameof(CardDiscountValue)); }
		}

		public string _DeliveryFeeValue = null;
		public string DeliveryFeeValue
		{
			get { return _DeliveryFeeValue; }
			set { _DeliveryFeeValue = value; OnPropertyChanged(nameof(DeliveryFeeValue)); }
		}

		public string _TotalPriceValue = null;
		public string TotalPriceValue
		{
			get { return _TotalPriceValue; }
			set { _TotalPriceValue = value; OnPropertyChanged(nameof(TotalPriceValue)); }
		}

		public bool _TotalPriceInformationVisibility = false;
		/// <summary>
		/// Shows the discount and delivery fee breakdown; it is set true only after a card balance
		/// is taken into the cart, and false on each page load or when applying that balance fails.
		/// </summary>
		public bool TotalPriceInformationVisibility
		{
			get { return _TotalPriceInformationVisibility; }
			set { _TotalPriceInformationVisibility = value; OnPropertyChanged(nameof(TotalPriceInformationVisibility)); }
		}

		#endregion

		#region Constructor-Functions

		public OrderSummaryPage()
        {
            InitializeComponent();
			// The page is its own binding context, so the XAML bindings read the properties above.
			BindingContext = this;
		}

        #endregion

        #region Support Functions

        /// <summary>
        /// Shows the spinner and disables navigation until TurnOffLoadingOverlay runs; callers that
        /// are not on the UI thread reach it through Dispatcher.Dispatch.
        /// </summary>
        private void EnableLoadingOverlay()
		{
			Loading_Border.IsVisible = true;
			Loading.IsRunning = true;

			DisableControls();
		}

		private void TurnOffLoadingOverlay()
		{
			Loading_Border.IsVisible = false;
			Loading.IsRunning = false;

			EnableControls();
		}

		/// <summary>
		/// Covers the back arrow and all five menu buttons, so no navigation can start while
		/// checkout work or a pop-up is pending.
		/// </summary>
		private void DisableControls()
		{
			Back_Arrow.IsEnabled = false;
			MenuButton_Home.IsEnabled = false;
			MenuButton_Order.IsEnabled = false;
			MenuButton_Card.IsEnabled = false;
			MenuButton_Profile.IsEnabled = false;
			MenuButton_Coupons.IsEnabled = false;
		}

		private void EnableControls()
		{
			MenuButton_Home.IsEnabled = true;
			Back_Arrow.IsEnabled = true;
			MenuButton_Order.IsEnabled = true;
			MenuButton_Card.IsEnabled = true;
			MenuButton_Coupons.IsEnabled = true;
			MenuButton_Profile.IsEnabled = true;
		}

		/// <summary>
		/// Loads the items, restaurant details and cart state, then hands the list to the view; it
		/// is called from Loaded and from each CartChanged, always before UpdateTotalPriceAndCart.
		/// </summary>
		private async Task LoadOrderSummary()
		{
			// List of items that makes up the cart
			var itemsInSummary = await OrderSummaryItemDataTemplate.GetSummaryItems();

			// Reads the restaurant held statically by OrderMainPage with no null check, so that
			// page must have set it before this one loads.
			RestaurantAddress = OrderMainPage.ChosenRestaurant.Address;
			RestaurantCity = OrderMainPage.ChosenRestaurant.City;

			SummaryItems = null;
			// A null result leaves SummaryItems null, which clears the list view.
			if (itemsInSummary != null)
			{
				SummaryItems = itemsInSummary.ToList();

			}

			// Each load of the page starts from a cart without applied loyalty or a pending request,
			// so a balance chosen earlier must be chosen again through the Finalize flow; a reload
			// while that flow runs keeps what it applied.
			if (!AskUseCardBalance)
			await Task.Run(() =>
			{
				ApplicationManager.Instance.CurrentCart.ResetLoyalty();
				ApplicationManager.Instance.CurrentCart.WinRestRequest = null;
			});

			ApplyData();

			// Only the spinner is stopped here; the overlay border is left as it is.
			Dispatcher.Dispatch(() =>
			{
				Loading.IsRunning = false;
			});
		}

		private void ApplyData()
		{
			// ItemsSource must be set on the UI thread, and LoadOrderSummary can resume on another
			// thread after awaiting background work.
			if (Dispatcher.IsDispatchRequired)
			{
				Dispatcher.Dispatch(() =>
				{
					OrderSummary_CollectionView.ItemsSource = SummaryItems;
				});
			}
			else
			{
				OrderSummary_CollectionView.ItemsSource = SummaryItems;
			}
		}

		/// <summary>
		/// Enables Finalize only if the cart has at least one line without a ParentId, so an empty
		/// cart, or one holding only lines with a parent, keeps it disabled.
		/// </summary>
		private async Task UpdateTotalPriceAndCart()
		{
			// Garantee async functionality
			await Task.Yield();

			TotalCartPriceValueText = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.Total);
			// TotalWithDiscount is the amount FinalPaymentAsync checks to decide whether anything
			// is left to pay.
			TotalPriceValue = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.TotalWithDiscount);

			FinalizeButtonIsEnabled = ApplicationManager.Instance.CurrentCart.Lines.Where(query => !query.ParentId.HasValue).Any();

			// Notify UI Changes
			OnPropertyChanged(nameof(FinalizeButtonIsEnabled));
			OnPropertyChanged(nameof(TotalCartPriceValueText));
		}

		/// <summary>
		/// Returns whether navigation away may go ahead: true without asking when Count is below 1,
		/// otherwise true only when the user confirms, which also empties the cart. Dismissing the
		/// pop-up without a bool result counts as a refusal.
		/// </summary>
		private async Task<bool> AbandonCartQuestion()
		{
			if (ApplicationManager.Instance.CurrentCart.Count >= decimal.One)
			{
				var abandonCartPopUp = new ChoicePopUp("", AppResources.OrderMainPage_Cancel);

				var userResult = await this.ShowPopupAsync(abandonCartPopUp);

				if (userResult is bool userDecision)
				{
					if (userDecision)
					{
						ApplicationManager.Instance.CurrentCart.Clean();
						return true;
					}
				}
				return false;
			}

			return true;
		}


		/// <summary>
		/// Builds the question around AvailableBalance; yes applies the balance, while no or a
		/// dismissed pop-up lets the flow continue without it.
		/// </summary>
		private async Task UseCardBalance()
		{
			string question = AppResources.OrderSummaryPage_Has_Label + " \n";
			question += AvailableBalance + "\n";
			question += AppResources.OrderSummaryPage_InYourCard_Label + "\n" + AppResources.OrderSummaryPage_WanToUse_Label;
			var useBalancePopUp = new ChoicePopUp(AppResources.OrderSummaryPage_BalanceIn_Label + " " + AppResources.OrderSummaryPage_Card, question);
			var response = await this.ShowPopupAsync(useBalancePopUp);
			if (response is bool userChoice)
			{
				if (userChoice)
				{
					await LoyaltyUseBalance();
					return;
				}
			}
			await LoyaltyDontUseBalance();
		}

		/// <summary>
		/// First checkout stage. It validates with loyalty off the UI thread, optionally takes the
		/// card balance, confirms the tax number, then pays, in that order. A failed validation
		/// resets loyalty and clears AskUseCardBalance so the next Finalize tap starts over.
		/// Without a loyalty card the method goes straight to payment with the flag still set.
		/// </summary>
		private async Task ValidateCartAsync()
		{
			Dispatcher.Dispatch(EnableLoadingOverlay);
			var cartValidation = ValidationResult.OK;

			await Task.Run(() =>
			{
				cartValidation = ApplicationManager.Instance.CurrentCart.ValidateWithLoyalty(true);
			});

			if (cartValidation != ValidationResult.OK)
			{
				this.ShowPopup(new AlertPopUp(AppResources.OrderSummaryPage_CheckoutErrorTitle, AppResources.OrderSummaryPage_CheckoutErrorMsg, AppResources.General_Ok));
				Dispatcher.Dispatch(TurnOffLoadingOverlay);

				await Task.Run(() =>
				{
					ApplicationManager.Instance.CurrentCart.ResetLoyalty();
					ApplicationManager.Instance.CurrentCart.WinRestRequest = null;
				});

				AskUseCardBalance = false;
				return;
			}

			cartValidation = ValidationResult.OK;
			var card = ApplicationManager.Instance.CurrentCart.LoyaltyCardInformation;

			if (card != null)
			{
				if (card.MoneyBalance > 0)
				{
					// The overlay is dropped before the pop-up so the user can answer it.
					Dispatcher.Dispatch(TurnOffLoadingOverlay);

					AvailableBalance = UnifiedUtils.GetCurrencyString(card.MoneyBalance);

					await UseCardBalance();

					// A balance that could not be applied ends the flow, as a failed validation
					// does above.
					if (!AskUseCardBalance)
						return;
				}

				// Pop-Up Para Validar a segurança do NIF do Utilizador
				var taxNumberPopUp = new OrderTaxNumber(!string.IsNullOrEmpty(ApplicationManager.Instance.CurrentCart.ClientTaxNumber) ? ApplicationManager.Instance.CurrentCart.ClientTaxNumber : card.TaxNumber);
				// The pop-up is prefilled with the tax number already on the cart, or else the
				// card's; this handler stores a non-empty entry on the cart before payment.
				taxNumberPopUp.PopupButtonClicked += OnPopupButtonClicked;

				// Apresentar o Pop-Up do Numero de Contribuinte
				await this.ShowPopupAsync(taxNumberPopUp);
			}

			// Reached with or without a card, and awaits either the payment pop-up or the
			// zero-amount order.
			await FinalPaymentAsync();

			Dispatcher.Dispatch(TurnOffLoadingOverlay);
		}

		/// <summary>
		/// Used when nothing is left to pay: it places the order with a zero cash amount and the
		/// current time. Both OK and Just_Bali count as success and lead to OrderSuccessfulPage;
		/// any other result shows an error and keeps the user on this page.
		/// </summary>
		private async Task PayWithDiscount()
		{
			Dispatcher.Dispatch(EnableLoadingOverlay);

			var result = ValidationResult.OK;

			await Task.Run(() =>
			{
				result = ApplicationManager.Instance.CurrentCart.OrderAndPayStoreCash(null, 0d, DateTime.Now, true, null, null, null);
			});
			if (result != ValidationResult.OK && result != ValidationResult.Just_Bali)
			{
				this.ShowPopup(new AlertPopUp(AppResources.OrderSummaryPage_CheckoutErrorTitle, AppResources.OrderSummaryPage_CheckoutErrorMsg, AppResources.General_Ok));
				Dispatcher.Dispatch(TurnOffLoadingOverlay);
				return;
			}

			await Utils.NavigateToPage("OrderSuccessfulPage");

			Dispatcher.Dispatch(TurnOffLoadingOverlay);
		}

		private async Task FinalPaymentAsync()
		{
			// A positive remainder needs a payment method; otherwise the order is placed without a
			// payment amount.
			if (ApplicationManager.Instance.CurrentCart.TotalWithDiscount > 0)
			{
				var paymentMethodPopup = new PaymentMethodPopUp();
				await this.ShowPopupAsync(paymentMethodPopup);
			}
			else
			{
				await PayWithDiscount();
			}
		}

		private async void OnPopupButtonClicked(object sender, PopupEventArgs e)
		{
			// Garantee the async behavioral
			await Task.Yield();

			// Keeps an empty entry from replacing the number already on the cart, and does nothing
			// when there is no current cart.
			if (!string.IsNullOrEmpty(e.String_Value) && ApplicationManager.Instance.CurrentCart != null)
			{
				ApplicationManager.Instance.CurrentCart.ClientTaxNumber = e.String_Value;
			}
		}

		/// <summary>
		/// This is static, so it is shared by every instance of this page. It is reset only in
		/// NavigatedFrom and on a failed validation or balance.
		/// </summary>
		private static bool AskUseCardBalance { get; set; } = false;

		#endregion

		#region Events

		private async void ContentPage_Loaded(object sender, EventArgs e)
		{
			Loading.IsRunning = true;

			// Unsubscribing first keeps a repeated Loaded from attaching the handler twice, which
			// would reload the summary twice for every change.
			ApplicationManager.Instance.CurrentCart.CartChanged -= CartChangedEvent;
			ApplicationManager.Instance.CurrentCart.CartChanged += CartChangedEvent;

			// Hides any balance breakdown from a previous visit; only LoyaltyUseBalance shows it
			// again.
			TotalPriceInformationVisibility = false;

			await LoadOrderSummary();
			await UpdateTotalPriceAndCart();
		}

		private void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
		{
			// Leaving the page by any route makes the next Finalize tap run validation again.
			AskUseCardBalance = false;
		}

		private void ContentPage_Unloaded(object sender, EventArgs e)
		{
			// Pairs with the subscription in Loaded so that an unloaded page stops reacting to
			// cart changes.
			ApplicationManager.Instance.CurrentCart.CartChanged -= CartChangedEvent;
		}

		private async void CartChangedEvent(object sender, CartChangedEventArgs e)
		{
			// Runs the same reload as Loaded, in the same order, whenever the cart reports a
			// change.
			await LoadOrderSummary();
			await UpdateTotalPriceAndCart();
		}

		private async void BackArrow_Clicked(object sender, EventArgs e)
		{

			// Drops any applied loyalty and pending request before going back, so the previous
			// page sees a cart without them.
			await Task.Run(() =>
			{
				ApplicationManager.Instance.CurrentCart.ResetLoyalty();
				ApplicationManager.Instance.CurrentCart.WinRestRequest = null;
			});

			await Utils.NavigateToPage("..");
		}

		private async void ReturnToMenus_Button_Clicked(object sender, EventArgs e)
		{
			// Goes back to the menu of the same restaurant by passing it as the chosenRestaurant
			// navigation parameter.
			var parameters = new Dictionary<string, object>()
            {
                {"chosenRestaurant", OrderMainPage.ChosenRestaurant }
            };
			await Utils.NavigateToPage("OrderMainPage", parameters);
		}

		private async void FinalizeOrder_Button_Clicked(object sender, EventArgs e)
		{
			// With the flag clear the full validation flow runs. With it set, which happens after
			// an earlier tap passed validation and settled the balance, the tap skips straight to
			// payment by the same rule as FinalPaymentAsync.
			if (!AskUseCardBalance)
			{
				AskUseCardBalance = true;
				await ValidateCartAsync();
			}
			else
			{

				if (ApplicationManager.Instance.CurrentCart.TotalWithDiscount > 0)
				{
					var paymentMethodPopup = new PaymentMethodPopUp();
					await this.ShowPopupAsync(paymentMethodPopup);
				}
				else
				{
					await PayWithDiscount();
				}
			}
		}

		private async void RemoveProduct_Button_Clicked(object sender, EventArgs e)
		{
			// Acts only when the tapped button belongs to a list row; any other sender or binding
			// context is ignored.
			if (sender is not ImageButton senderObject)
			{
				return;
			}
			if (senderObject.BindingContext is not OrderSummaryItemDataTemplate itemToRemove)
			{
				return;
			}

			// The row removes its own item from the cart, and the totals are then read again from
			// the cart.
			itemToRemove.RemoveFromCart();

			await UpdateTotalPriceAndCart();
		}


		private async void DecreaseQuantity_Button_Clicked(object sender, EventArgs e)
		{
			if (sender is not ImageButton senderObject)
			{
				return;
			}
			if (senderObject.BindingContext is not OrderSummaryItemDataTemplate itemToDecrease)
			{
				return;
			}

			// Changes the quantity on the row's item directly, refreshes the row, then the totals.
			itemToDecrease.Item.Quantity -= 1;
			itemToDecrease.NotifyPropertiesChanged();

			await UpdateTotalPriceAndCart();
		}

		private async void IncreaseQuantity_Button_Clicked(object sender, EventArgs e)
		{
			if (sender is not ImageButton senderObject)
			{
				return;
			}
			if (senderObject.BindingContext is not OrderSummaryItemDataTemplate itemToIncrease)
			{
				return;
			}

			itemToIncrease.Item.Quantity += 1;
			itemToIncrease.NotifyPropertiesChanged();

			await UpdateTotalPriceAndCart();
		}

		private async Task LoyaltyUseBalance()
		{
			// Get Loyalty Information
			var card = ApplicationManager.Instance.CurrentCart.LoyaltyCardInformation;

			// Takes the smaller of the cart total and the card balance. For example, a total of
			// 12.50 with a balance of 20.00 gives 12.50, while a total of 30.00 with a balance of
			// 20.00 gives 20.00.
			var cardBalanceDiscount = ApplicationManager.Instance.CurrentCart.Total <= card.MoneyBalance ? ApplicationManager.Instance.CurrentCart.Total : card.MoneyBalance;

			// Update Summary Page UI
			this.CardDiscountValue = UnifiedUtils.GetCurrencyString(cardBalanceDiscount);

			// The breakdown shows a zero delivery fee.
			this.DeliveryFeeValue = UnifiedUtils.GetCurrencyString(0.0);

			TotalPriceInformationVisibility = true;

			// Apply the balance
			ApplicationManager.Instance.CurrentCart.RebateLoyaltyMoney(cardBalanceDiscount);

			var cartValidation = ValidationResult.OK;

			// Validation
			await Task.Run(() =>
			{
				cartValidation = ApplicationManager.Instance.CurrentCart.ApplyLoyalty(true);
			});

			if (cartValidation != ValidationResult.OK)
			{
				CommunityToolkit.Maui.Views.PopupExtensions.ShowPopup(this, new AlertPopUp(
								AppResources.OrderSummaryPage_CheckoutErrorTitle,
								AppResources.OrderSummaryPage_CheckoutErrorMsg,
								AppResources.General_Ok
						));
				Dispatcher.Dispatch(TurnOffLoadingOverlay);

				// The balance is not applied: its breakdown goes, and the cleared flag stops the
				// caller and makes the next Finalize tap validate again.
				TotalPriceInformationVisibility = false;
				ApplicationManager.Instance.CurrentCart.ResetLoyalty();
				AskUseCardBalance = false;
				return;
			}

			await UpdateTotalPriceAndCart();
		}

		private async Task LoyaltyDontUseBalance()
		{
			// Declining keeps the flag set so the caller goes on to the tax number and payment,
			// and loyalty is applied without a money rebate.
			AskUseCardBalance = true;
			await Task.Run(() =>
			{
				ApplicationManager.Instance.CurrentCart.ApplyLoyalty(true);
			});
		}


		private async void Home_Tapped(object sender, TappedEventArgs e)
		{
			// Each menu tap locks navigation while the abandon question is open, and the controls
			// come back only if the user stays.
			DisableControls();

			if (await AbandonCartQuestion())
				await Utils.NavigateToPage("HighlightsPage");
			else
				EnableControls();
		}

		private async void Card_Tapped(object sender, TappedEventArgs e)
		{
			// Follows the same flow as Home_Tapped, for the card page.
			DisableControls();
			if (await AbandonCartQuestion())
				Utils.NavigateToPage("CardMainPage");
			else
				EnableControls();
		}

		private async void Coupon_Tapped(object sender, TappedEventArgs e)
		{
			// Follows the same flow as Home_Tapped, for the coupons page.
			DisableControls();
			if (await AbandonCartQuestion())
				Utils.NavigateToPage("CouponsMainPage");
			else
				EnableControls();
		}

		private async void Profile_Tapped(object sender, TappedEventArgs e)
		{
			// Follows the same flow as Home_Tapped, for the profile page.
			DisableControls();
			if (await AbandonCartQuestion())
				Utils.NavigateToPage("ProfileMainPage");
			else
				EnableControls();
		}

		#endregion
	}
}
