/*
 * Confirmation page shown after an order is placed, showing the order's restaurant, number, total,
 * order type, payment method and the client's tax id. When the page loads it copies the address
 * from OrderMainPage's chosen restaurant, then LoadPaymentDetails fetches loyalty card info on a
 * background thread and fills the bindable properties from the current cart. The cart is cleared
 * only after every value has been copied from it, so the cart must still hold the order when the
 * page loads. ChosenPaymentMethod arrives through the navigation query, and the tap handlers route
 * to the app's other main pages.
 */
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using RestaurantApp.Cart;
using RestaurantApp.Model;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Order;

[QueryProperty(nameof(ChosenPaymentMethod), nameof(ChosenPaymentMethod))]
public partial class OrderSuccessfulPage : ContentPage
{
    public static Classes.StoreLocationDataTemplate ChosenRestaurant { get; set; }

    /// <summary>
    /// Each backing field's property setter raises OnPropertyChanged so the XAML bindings refresh
    /// when LoadPaymentDetails assigns new values.
    /// </summary>
    private string _PaymentMethodImageSource;
    public string PaymentMethodImageSource
    {
        set
        {
            _PaymentMethodImageSource = value;
            OnPropertyChanged(nameof(PaymentMethodImageSource));
        }
        get => _PaymentMethodImageSource;
    }
    /// <summary>
    /// Filled by the QueryProperty attribute from a navigation query parameter of the same name,
    /// before the page's Loaded handler runs.
    /// </summary>
    public PaymentMethodStore ChosenPaymentMethod { get; set; }

    public string _PaymentMethodName;
    public string PaymentMethodName
    {
        set
        {
            _PaymentMethodName = value;
            OnPropertyChanged(nameof(PaymentMethodName));
        }
        get => _PaymentMethodName;
    }


    private string _OrderTypeImageSource;
    public string OrderTypeImageSource
    {
        set
        {
            _OrderTypeImageSource = value;
            OnPropertyChanged(nameof(OrderTypeImageSource));
        }
        get => _OrderTypeImageSource;
    }

    public DeliveryTypeEnum deliveryType { get; set; }

    private string _OrderTypeName;
    public string OrderTypeName
    {
        set
        {
            _OrderTypeName = value;
            OnPropertyChanged(nameof(OrderTypeName));
        }
        get => _OrderTypeName;
    }
    private string _RestaurantCity;
    public string RestaurantCity
    {
        set
        {
            _RestaurantCity = value;
            OnPropertyChanged(nameof(RestaurantCity));
        }
        get => _RestaurantCity;
    }
    private string _RestaurantAddress;
    public string RestaurantAddress
    {
        set
        {
            _RestaurantAddress = value;
            OnPropertyChanged(nameof(RestaurantAddress));
        }
        get => _RestaurantAddress;
    }

    public string _TotalPriceValue;
    public string TotalPriceValue
    {
        set
        {
            _TotalPriceValue = value;
            OnPropertyChanged(nameof(TotalPriceValue));
        }
        get => _TotalPriceValue;
    }
    public string _OrderNumber;
    public string OrderNumber
    {
        set
        {
            _OrderNumber = value;
            OnPropertyChanged(nameof(OrderNumber));
        }
        get => _OrderNumber;
    }
    private string _ClientNif;
    public string ClientNif
    {
        set
        {
            _ClientNif = value;
            OnPropertyChanged(nameof(ClientNif));
        }
        get => _ClientNif;
    }
    /// <summary>
    /// Defaults to false; only the SIBS_CARD and MBWAY branches in LoadPaymentDetails set it to
    /// true.
    /// </summary>
    private bool _PayMethodVisibility;
    public bool PayMethodVisibility
    {
        set
        {
            _PayMethodVisibility = value;
            OnPropertyChanged(nameof(PayMethodVisibility));
        }
        get => _PayMethodVisibility;
    }
    private bool _UserNifVisibility;
    public bool UserNifVisibility
    {
        set
        {
            _UserNifVisibility = value;
            OnPropertyChanged(nameof(UserNifVisibility));
        }
        get => _UserNifVisibility;
    }
    public RestaurantApp.LoyaltyClient profile { get; set; }

    /// <summary>
    /// Disables the follow-order button while details are loading, so the user can't leave before
    /// the cart has been read and cleared.
    /// </summary>
    private void EnableLoadingOverlay()
    {
        FollowOrder_Button.IsEnabled = false;
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        FollowOrder_Button.IsEnabled = true;
    }

    /// <summary>
    /// The restaurant comes from OrderMainPage's static ChosenRestaurant, not from this page's own
    /// static property.
    /// </summary>
    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        RestaurantAddress = OrderMainPage.ChosenRestaurant.Address;
        RestaurantCity = OrderMainPage.ChosenRestaurant.City;
        LoadPaymentDetails();
    }

    private async void LoadPaymentDetails()
    {
        // Dispatch queues the overlay change on the UI thread.
        Dispatcher.Dispatch(EnableLoadingOverlay);

        // The card lookup runs on the thread pool so the UI stays responsive; if LoyaltyManager is
        // null the null-conditional leaves profile null.
        await Task.Run(() => profile = ApplicationManager.Instance.LoyaltyManager?.GetCardInfo());

        // The tax id is shown only when a profile exists and its Contribuinte passes the
        // Portuguese tax id check; otherwise the placeholder text is shown.
        if (profile != null && Utils.ValidatePortugueseTaxId(profile.Contribuinte))
        {
            ClientNif = profile.Contribuinte;
        }
        else
        {
            ClientNif = "sem NIF";
        }

        // A zero total, for example an order fully covered by discounts, hides the payment method
        // row.
        if (ApplicationManager.Instance.CurrentCart.TotalWithDiscount == 0)
        {
            PayMethodVisibility = false;
        }

        // A ShortTransactionId of "A12" gives "NºA12"; a null cart leaves just "Nº".
        OrderNumber = "Nº" + ApplicationManager.Instance.CurrentCart?.ShortTransactionId;
        // Formatted with the pt-PT culture regardless of the device's locale.
        TotalPriceValue = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.TotalWithDiscount, "pt-PT");

        deliveryType = ApplicationManager.Instance.CurrentCart.DeliveryType;

        // Only TakeAway and EatIn set an icon and a name; any other delivery type leaves both
        // unset.
        switch (deliveryType)
        {
            case DeliveryTypeEnum.TakeAway:
                OrderTypeImageSource = "take_away_icon_yellow.svg";
                OrderTypeName = AppResources.OrderType_TakeAway;
                break;
            case DeliveryTypeEnum.EatIn:
                OrderTypeImageSource = "eatin_icon_yellow.svg";
                OrderTypeName = AppResources.OrderType_EatIn;
                break;
        }

        // A free order shows no payment method, whichever was chosen.
        if (ChosenPaymentMethod != null && ApplicationManager.Instance.CurrentCart.TotalWithDiscount != 0)
        {
            // MethodName is set first as a fallback; the two known method types then overwrite it
            // with a localized name. Any other type keeps MethodName, but the row stays hidden
            // because visibility is never set to true.
            PaymentMethodName = ChosenPaymentMethod.MethodName;
            switch (ChosenPaymentMethod.MethodType)
            {
                case PaymentMethodStore.PayMethodType.SIBS_CARD:
                    PayMethodVisibility = true;
                    PaymentMethodImageSource = "credit_card_icon_yellow.svg";
                    PaymentMethodName = AppResources.PaymentMethodPopUp_Card;
                    break;
                case PaymentMethodStore.PayMethodType.MBWAY:
                    PaymentMethodImageSource = "mbway_icon.png";
                    PayMethodVisibility = true;
                    PaymentMethodName = AppResources.PaymentMethodPopUp_MBWay;
                    break;
            }
        }

        // The overlay is turned off before the cart is cleared, after every value has already been
        // copied from the cart.
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
        // Clearing must come last because every value above is read from CurrentCart.
        ApplicationManager.Instance.CurrentCart.Clean();
    }

    private void FollowOrder_Button_Clicked(object sender, EventArgs e)
    {
        // Goes to the order tracking page.
        Utils.NavigateToPage(nameof(OrderFollowPage));
    }

    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        // The remaining tap handlers navigate by route name to the app's main sections.
        Utils.NavigateToPage("HighlightsPage");
    }

    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        Utils.NavigateToPage(nameof(OrderMainPage));
    }

    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        Utils.NavigateToPage("CardMainPage");
    }

    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        Utils.NavigateToPage("CouponsMainPage");
    }

    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        Utils.NavigateToPage("ProfileMainPage");
    }

    public OrderSuccessfulPage()
    {
        InitializeComponent();
        // Binding to the page itself makes the XAML bindings resolve against these properties.
        BindingContext = this;
    }
}
