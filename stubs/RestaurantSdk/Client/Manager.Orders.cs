// Stand-in for the restaurant chain's client library: the stores, their catalogue and the cart.
using Microsoft.Maui.Devices.Sensors;
using RestaurantApp.Model;
using RestaurantServer;

namespace RestaurantApp
{
    public partial class Manager
    {
        GoogleMapPlaceAPI.Location userLocation;

        /// <summary>The stores, each with its distance in km from the location last set (0 without one).</summary>
        public Task<List<StoreObject>> GetAllStores(bool refresh)
        {
            var stores = Server.Current.GetStores();
            foreach (var store in stores)
                store.Distance = userLocation == null ? 0
                    : Location.CalculateDistance(userLocation.lat, userLocation.lng, store.location.lat, store.location.lng, DistanceUnits.Kilometers);
            return Task.FromResult(stores);
        }

        public StoreObject GetStore(long storeId) => Server.Current.GetStore(storeId);

        public SectionProductObject GetProduct(StoreObject store, long productId) => Server.Current.GetProduct(store, productId);

        public IEnumerable<SectionProductFamilyObject> GetProductFamilies(StoreObject store, bool refresh, int deliveryType, bool onlyMenus, bool onlyProducts, bool includeHidden)
            => Server.Current.GetProductFamilies(store);

        /// <summary>Where the phone is, for the stores' distances.</summary>
        public void SetLocation(GoogleMapPlaceAPI.Location location) => userLocation = location;

        /// <summary>Starts an empty cart for the store; it becomes CurrentCart.</summary>
        public Model.Cart CreateCart(long storeId)
        {
            CurrentCart = new Model.Cart { StoreId = storeId, Store = GetStore(storeId) };
            return CurrentCart;
        }

        /// <summary>Drops the current cart (only when it is the store's, if a store is given).</summary>
        public void DeleteCart(long? storeId = null)
        {
            if (storeId == null || CurrentCart?.StoreId == storeId)
                CurrentCart = null;
        }
    }
}
