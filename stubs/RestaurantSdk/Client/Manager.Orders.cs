// Stand-in for the restaurant chain's client library: the stores, their catalogue and the cart.
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Manager
    {
        public Task<List<StoreObject>> GetAllStores(bool refresh) => throw new NotImplementedException();

        public StoreObject GetStore(long storeId) => throw new NotImplementedException();

        public SectionProductObject GetProduct(StoreObject store, long productId) => throw new NotImplementedException();

        public IEnumerable<SectionProductFamilyObject> GetProductFamilies(StoreObject store, bool refresh, int deliveryType, bool onlyMenus, bool onlyProducts, bool includeHidden)
            => throw new NotImplementedException();

        public void SetLocation(GoogleMapPlaceAPI.Location location) => throw new NotImplementedException();

        public Model.Cart CreateCart(long storeId) => throw new NotImplementedException();

        public void DeleteCart(long? storeId = null) => throw new NotImplementedException();
    }
}
