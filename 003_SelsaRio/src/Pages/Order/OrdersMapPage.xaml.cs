/*
 * Lists the stores, lets the user pick one and an order type, and starts a cart for that store.
 * Each time the page appears it resets the selection flags and shows a loading overlay that
 * disables the four menu buttons. It then asks for location permission, stores the device position
 * in ApplicationManager, fetches all stores, builds their location templates and binds them to the
 * collection view. Tapping a store opens an order-type popup. The popup's button event replaces
 * any existing cart with one for that store and navigates to the order page with the chosen
 * template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.Order;
using SelsaRio.Pages.PopUps;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using RestaurantApp;
using RestaurantApp.Model;

namespace SelsaRio.Pages.Order
{
    public partial class OrdersMapPage : ContentPage
    {
        public List<StoreObject> StoreList { get; set; }

        public List<StoreLocationDataTemplate> StoreLocations { get; set; }

        public bool StoreChosen { get; set; }

        private PermissionStatus LocationStatus { get; set; }

        /// <summary>
        /// Static, so one value is shared by every instance of the page. OnAppearing resets it to
        /// false, and RestaurantItem_Tapped sets it to true when the tapped store reports itself
        /// closed.
        /// </summary>
        public static bool StoreClosed { get; set; }

        public OrdersMapPage()
        {
            InitializeComponent();
        }

        private async Task LoadStoresLocationsAsync()
        {
            Dispatcher.Dispatch(EnableLoadingOverlay);

            // Awaited before the stores are fetched, so any position it obtains is already set in
            // ApplicationManager when GetAllStores runs.
            await RequestLocationPermissionAsync();

            StoreList = await ApplicationManager.Instance.GetAllStores(true);
            StoreLocations = await StoreLocationDataTemplate.GetStoreLocations(StoreList);
            ApplyStoreLocations();
            // Keeps the overlay up for half a second after the list is bound before the controls
            // are re-enabled.
            await Task.Delay(500);
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
        }

        private void ApplyStoreLocations()
        {
            // ItemsSource must be set on the UI thread, and this may run on a continuation off it,
            // so the assignment is dispatched when required.
            if (Dispatcher.IsDispatchRequired)
            {
                Dispatcher.Dispatch(() =>
                {
                    StoreLocations_CollectionView.ItemsSource = StoreLocations;
                });
            }
            else
            {
                StoreLocations_CollectionView.ItemsSource = StoreLocations;
            }
        }

        /// <summary>
        /// Any exception is swallowed, so the page loads its stores even when location fails. A
        /// denied permission or a null fix within the 10 second timeout leaves the manager's
        /// location unchanged.
        /// </summary>
        private async Task RequestLocationPermissionAsync()
        {
            try
            {
                LocationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (LocationStatus != PermissionStatus.Granted)
                {
                    LocationStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (LocationStatus == PermissionStatus.Granted)
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                    Location? location = await Geolocation.Default.GetLocationAsync(request);
                    if (location != null)
                    {
                        var userLocation = new RestaurantApp.GoogleMapPlaceAPI.Location() { lat = location.Latitude, lng = location.Longitude };
                        ApplicationManager.Instance.SetLocation(userLocation);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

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

        private void DisableControls()
        {
            MenuButton_Home.IsEnabled = false;
            MenuButton_Card.IsEnabled = false;
            MenuButton_Coupons.IsEnabled = false;
            MenuButton_Profile.IsEnabled = false;
        }

        private void EnableControls()
        {
            MenuButton_Home.IsEnabled = true;
            MenuButton_Card.IsEnabled = true;
            MenuButton_Coupons.IsEnabled = true;
            MenuButton_Profile.IsEnabled = true;
        }

        /// <summary>
        /// An existing cart is deleted first so only the new store's cart remains. TakeAway maps to
        /// SetTakAway, and every other delivery type maps to SetRestaurant.
        /// </summary>
        private void InitializeCart(PopupEventArgs e)
        {
            if (ApplicationManager.Instance.CurrentCart != null)
            {
                ApplicationManager.Instance.DeleteCart();
            }

            ApplicationManager.Instance.CreateCart(e.StoreTemplate.StoreId);
            ApplicationManager.Instance.CurrentCart.StoreId = e.StoreTemplate.StoreId;
            if (e.Delivery_Type == RestaurantApp.Cart.DeliveryTypeEnum.TakeAway)
                ApplicationManager.Instance.CurrentCart.SetTakAway();
            else
                ApplicationManager.Instance.CurrentCart.SetRestaurant();

            ApplicationManager.Store = ApplicationManager.Instance.GetStore(e.StoreTemplate.StoreId);
        }

        /// <summary>
        /// The overlay is left on because the page navigates away. OnAppearing reloads and hides it
        /// when the user comes back.
        /// </summary>
        private async void OnPopupButtonClicked(object? sender, PopupEventArgs e)
        {
            Dispatcher.Dispatch(EnableLoadingOverlay);
            InitializeCart(e);

            var parameters = new Dictionary<string, object>() { { "ChosenRestaurant", e.StoreTemplate } };
            await Utils.NavigateToPage("OrderMainPage", parameters);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            StoreChosen = false;
            StoreClosed = false;

            await LoadStoresLocationsAsync();
        }

        /// <summary>
        /// StoreChosen blocks a second tap from opening another popup while one is already in
        /// progress.
        /// </summary>
        private async void RestaurantItem_Tapped(object? sender, TappedEventArgs e)
        {
            if (StoreChosen)
                return;

            StoreChosen = true;

            Dispatcher.Dispatch(EnableLoadingOverlay);
            if (sender is not Grid storeItem) return;
            if (storeItem.BindingContext is StoreLocationDataTemplate restaurant)
            {
                // The notice is awaited, and the order-type popup still opens after it is
                // dismissed.
                if (ApplicationManager.Application_Disable_Request)
                    await this.ShowPopupAsync(new AlertPopUp("Aviso",
                                                             "Pedimos desculpa.\nMas os pedidos na aplicação\nestão temporariamente inativos.",
                                                             "OK"));

                if (restaurant.StoreClosed == true)
                    StoreClosed = true;

                // The store is matched by ID; FirstOrDefault passes null to the popup if no store
                // in StoreList has that ID.
                var orderTypePopUp = new OrderTypePopUp(StoreList.FirstOrDefault(query => query.store.StoreID == restaurant.StoreId), restaurant);
                orderTypePopUp.PopupButtonClicked += OnPopupButtonClicked;
                await this.ShowPopupAsync(orderTypePopUp);
                // Cleared once the popup closes so another store can be tapped.
                StoreChosen = false;
                return;
            }

            StoreChosen = false;
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
        }

        private async void Home_Tapped(object? sender, TappedEventArgs e)
        {
            // Called directly, not through the dispatcher, because tap handlers already run on the
            // UI thread. Showing the overlay also disables the menu buttons during navigation.
            EnableLoadingOverlay();
            await Utils.NavigateToPage("HighlightsPage");
        }
        
        private async void Card_Tapped(object? sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            await Utils.NavigateToPage("CardMainPage");
        }

        private async void Coupon_Tapped(object? sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            await Utils.NavigateToPage("CouponsMainPage");
        }

        private async void Profile_Tapped(object? sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            await Utils.NavigateToPage("ProfileMainPage");
        }
    }
}
