// The server's stores: where they are, their opening hours, the order types they take and the
// payment methods they accept.
using System.Text.Json;
using RestaurantApp.Model;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly List<StoreObject> stores = Load<List<StoreObject>>("stores.json");

        /// <summary>The chain's stores, as sent to the app (copies: the app's changes stay in the app).</summary>
        public List<StoreObject> GetStores() => Copy(stores);

        /// <summary>The store with the id, or null.</summary>
        public StoreObject GetStore(long storeId) => Copy(stores.FirstOrDefault(query => query.store.StoreID == storeId));

        static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, JsonOptions), JsonOptions);
    }
}
