using SelsaRio.Classes;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Cart;

namespace SelsaRio.Pages.PopUps;

public partial class OrderTypePopUp : Popup
{
    bool _TakeAwayVisibility = false;
    bool _EatInVisibility = false;

    StoreLocationDataTemplate StoreLocationObject { get; set; }
    RestaurantApp.Model.StoreObject ChosenRestaurant { get; set; }
    public event EventHandler<PopupEventArgs>? PopupButtonClicked;

    /// <summary>
    /// Setters raise change notification so the bound rows show or hide after construction.
    /// </summary>
    public bool TakeAwayVisibility 
    {
        get => _TakeAwayVisibility;
        set
        {
            _TakeAwayVisibility = value;
            OnPropertyChanged("TakeAwayVisibility");
        }

    }
    public bool EatInVisibility
    {   
        get => _EatInVisibility;
        set
        {
            _EatInVisibility = value;
            OnPropertyChanged("EatInVisibility");
        }
    }
    public OrderTypePopUp(RestaurantApp.Model.StoreObject restaurant, StoreLocationDataTemplate storeLocation)
    {
        InitializeComponent();
        // The popup closes only through an option tap, so the caller always gets a
        // PopupButtonClicked with a choice.
        CanBeDismissedByTappingOutsideOfPopup = false;
        // The XAML IsVisible bindings read EatInVisibility and TakeAwayVisibility from this popup
        // itself.
        BindingContext = this;

        ChosenRestaurant = restaurant;
        StoreLocationObject = storeLocation;

        TakeAwayVisibility = ChosenRestaurant.store.TakeAway;
        EatInVisibility = ChosenRestaurant.store.OrderRestaurant;
    }

    /// <summary>
    /// Both the option's row and its icon border register this handler, so one tap can arrive
    /// twice. Disabling the icon first, before invoking the event, marks the choice as taken, and
    /// a delivery that finds it taken does nothing.
    /// </summary>
    private void EatInRestaurant_Tapped(object sender, TappedEventArgs e)
    {      
        if (!EatInRestaurant_Button.IsEnabled)
            return;
        EatInRestaurant_Button.IsEnabled = false;
        PopupButtonClicked?.Invoke(this, new PopupEventArgs(DeliveryTypeEnum.EatIn, StoreLocationObject));
        this.Close();
    }
    private void TakeAway_Tapped(object sender, TappedEventArgs e)
    {       
        if (!TakeAway_Button.IsEnabled)
            return;
        TakeAway_Button.IsEnabled = false;
        PopupButtonClicked?.Invoke(this, new PopupEventArgs(DeliveryTypeEnum.TakeAway, StoreLocationObject));
        this.Close();
    }
}
