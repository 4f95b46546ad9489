namespace SelsaRio.Pages.Order;

using SelsaRio.Maps;
using SelsaRio.Listeners;
using SelsaRio.Pages.Order;
using SelsaRio.Resources.Localization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http.Json;
using ZXing.Net.Maui;
using Microsoft.Maui.Controls.Shapes;
using SelsaRio.Services;
using RestaurantAppV2.Shared.Models.Restaurant;
using FenvoBex.Services;

[QueryProperty(nameof(ChosenRestaurant), nameof(ChosenRestaurant))]
public partial class OrderMainPage : ContentPage, INotifyPropertyChanged
{
    // Colección observable para mostrar los productos en la CollectionView
    public ObservableCollection<Product> Products { get; set; } = new ObservableCollection<Product>();

    /// <summary>
    /// Holds the products for the common-products category, kept apart from Products so the visible
    /// list can be cleared without losing them.
    /// </summary>
    public ObservableCollection<Product> CommonProducts { get; set; } = new ObservableCollection<Product>();

    public MenusFilterHeaders CommonProductsFilterHeader { get; set; }
    public ObservableCollection<MenusFilterHeaders> MenusHeader { get; set; } = new ObservableCollection<MenusFilterHeaders>();

    public int CartItemsCount => MauiProgram.CartItemsCount;

    bool _finalizeButtonIsVisible;
    public bool FinalizeButtonIsVisible
    {
        get => _finalizeButtonIsVisible;
        set
        {
            _finalizeButtonIsVisible = value;
            OnPropertyChanged(nameof(FinalizeButtonIsVisible));
        }
    }

    bool _finalizeButtonIsEnabled;
    public bool FinalizeButtonIsEnabled
    {
        get => _finalizeButtonIsEnabled;
        set
        {
            _finalizeButtonIsEnabled = value;                       
            // The button colour is set here by hand, so the enabled and disabled look follows this
            // property rather than the button's own IsEnabled state.
            this.FinalizeOrder_Button.BackgroundColor = value ? (Color)Application.Current.Resources["MainYellow"] : (Color)Application.Current.Resources["MainGreyLigth"];

            OnPropertyChanged(nameof(FinalizeButtonIsEnabled));
        }
    }

    public List<CSMapLocationItem> LocationItems { get; set; }

    // Propiedad para enlazar los datos del restaurante
    public Restaurant ChosenRestaurant
    {
        get => _restaurant;
        set
        {
            _restaurant = value;
            // Only the two short bindings are refreshed; RestaurantFullAddress raises no change
            // notice and is read on demand.
            OnPropertyChanged(nameof(RestaurantAddress));
            OnPropertyChanged(nameof(RestaurantCity));
        }
    }

    public string TotalPriceValueText => $"{_totalOrderPrice}";
    // Address, City y Country del Restaurante
    public string RestaurantAddress => _restaurant?.Address ?? "";
    public string RestaurantCity => _restaurant?.City ?? "";
    /// <summary>
    /// Unlike the two above, this dereferences _restaurant directly and throws if no restaurant has
    /// been passed in yet.
    /// </summary>
    public string RestaurantFullAddress => $"{_restaurant.Address}, {_restaurant.City}, {_restaurant.Country}";

    int _restaurantId;
    Restaurant _restaurant;
    CancellationTokenSource _cancelTokenSource;
    bool _isCheckingLocation;
    double _totalOrderPrice = 0;
    double _totalOrderProductsPrice = 0;
    byte[] _byteArrayPickup = [];
    public OrderMainPage()
    {

        // Registers this instance in OrderUtils before InitializeComponent, so the latest page
        // built is the one OrderUtils refers to.
        OrderUtils.OrderMainPage = this;
        // BindingContext is set before InitializeComponent so the XAML bindings resolve against
        // this page from the start.
        BindingContext = this;

        InitializeComponent();

        Shell.SetNavBarIsVisible(this, false); // Oculta la barra de navegación
    }

    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        OcultarConBarraAbajo();
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        OcultarConBarraAbajo();
    }

    public void SetCommonProductsHeader(MenusFilterHeaders commonProductsFilterHeader)
    {
        CommonProductsFilterHeader = commonProductsFilterHeader;
        // The header is appended, so calling this twice adds the common tab twice.
        MenusHeader.Add(commonProductsFilterHeader);
    }

    public void ClearLists()
    {
        // Only Products is emptied; CommonProducts and MenusHeader keep their items.
        Products.Clear();
    }

    // Cambia a la página anterior
    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        // Navigation is queued on the shell dispatcher, so the click handler returns before the
        // route change runs.
        AppShell.Current.Dispatcher.Dispatch(async () =>
        {
            await Shell.Current.GoToAsync("///MenuMainPage");
        });
    }
}
