/*
 * Chooses how to pay for an order from the payment methods the current store offers. On
 * construction the popup binds to itself and shows a button for each supported method the store
 * lists, MB WAY or SIBS card. If neither is listed, it hides the title and shows a message with a
 * close button instead. Tapping a method navigates to that method's payment page and then closes
 * the popup.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Model;
using ZXing.Net.Maui;
using SelsaRio.Resources.Localization;

namespace SelsaRio.Pages.PopUps;

public partial class PaymentMethodPopUp : Popup
{
	/// <summary>
	/// Static, so one chosen restaurant is shared by every instance of this popup.
	/// </summary>
	public static StoreLocationDataTemplate ChosenRestaurant { get; set; }
	public PaymentMethodStore ChosenPayMethod { get; set; }

    private string _RestaurantCity;
    /// <summary>
    /// The setter raises a change notification so XAML bindings update, since the popup is its own
    /// BindingContext.
    /// </summary>
    public string RestaurantCity
    {
        get { return _RestaurantCity; }
        set
        {
            _RestaurantCity = value;
            OnPropertyChanged("RestaurantCity");
        }
    }

    private string _RestaurantAddress;
    public string RestaurantAddress
    {
        get { return _RestaurantAddress; }
        set
        {
            _RestaurantAddress = value;
            OnPropertyChanged("RestaurantAddress");
        }
    }
    /// <summary>
    /// Set once, when the popup instance is created.
    /// </summary>
    DateTime OrderDateTime = DateTime.Now;

    public PaymentMethodPopUp()
	{
		InitializeComponent();
		// While any payment method is shown the close button is hidden, so choosing a method is
		// the only way out.
		CanBeDismissedByTappingOutsideOfPopup = false;
		this.BindingContext = this;
        ValidatePayMethods();
    }

    /// <summary>
    /// A missing PaymentMethods list leaves both lookups null, giving the no-methods layout. A
    /// store listing only SIBS_CARD shows just the card button, with the close button and message
    /// hidden.
    /// </summary>
    void ValidatePayMethods()
    {
        bool HavePaymentMethods = false;
        var MBWayMethod = ApplicationManager.Store.PaymentMethods?.FirstOrDefault(query => query.MethodType == PaymentMethodStore.PayMethodType.MBWAY);
        if (MBWayMethod != null)
        {
            HavePaymentMethods = true;
            Button_MBWay.IsVisible = true;
            ButtonClosePopup.IsVisible = false;
            NoPayMethods_Label.IsVisible = false;
        }
        else
        {
            Button_MBWay.IsVisible = false;
        }

        var SibsCardMethod = ApplicationManager.Store.PaymentMethods?.FirstOrDefault(query => query.MethodType == PaymentMethodStore.PayMethodType.SIBS_CARD);
        if (SibsCardMethod != null)
        {
            HavePaymentMethods = true;
            Button_Card.IsVisible = true;
            ButtonClosePopup.IsVisible = false;
            NoPayMethods_Label.IsVisible = false;
        }
        else
        {
            Button_Card.IsVisible = false;
        }

        if (!HavePaymentMethods)
        {
            NoPayMethods_Label.IsVisible = true;
            PayMethodPopUp_Title.IsVisible = false;
            ButtonClosePopup.IsVisible = true;
            NoPayMethods_Label.IsVisible = true;
        }
    }

    #region MBWay section

    async void Button_MBWay_Clicked(object sender, EventArgs e)
    {
        // The button stays disabled while navigation is awaited, blocking repeat taps; the popup
        // closes only after navigation completes.
        Button_MBWay.IsEnabled = false;
        await Utils.NavigateToPage("MBWayPaymentPage");
        Close();
        Button_MBWay.IsEnabled = true;
    }

    #endregion

    #region Card Sibs section

    async void Button_CardSibs_Clicked(object sender, EventArgs e)
    {
        Button_Card.IsEnabled = false;
        await Utils.NavigateToPage("SibsCardPaymentPage");
        Close();
        Button_Card.IsEnabled = true;
    }
    #endregion

    void ButtonClosePopup_Clicked(object sender, EventArgs e)
    {
        ButtonClosePopup.IsEnabled = false;
        Close();
        ButtonClosePopup.IsEnabled = true;
    }
}
