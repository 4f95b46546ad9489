// Stand-in for the restaurant chain's client library: the client's personal data and the orders it
// placed through the app.
using RestaurantApp.Model;
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        public LoyaltyClient GetCardInfo() => Server.Current.GetCardInfo(manager.SessionToken);

        /// <summary>Stores the client's data on the server; the signed-in client is read again afterwards.</summary>
        public bool UpdateCardInfo(LoyaltyClient client)
        {
            if (!Server.Current.UpdateCardInfo(manager.SessionToken, client))
                return false;
            Client = Server.Current.GetClient(manager.SessionToken);
            return true;
        }

        /// <summary>The orders the signed-in client placed through the app, newest first; empty when no one is signed in.</summary>
        public List<ClientOrder> GetClientOrders()
            => (Server.Current.GetOrders(manager.SessionToken) ?? new())
                .Select(query => new ClientOrder { Number = query.Number, StoreName = query.StoreName, Date = query.Date, Total = query.Total })
                .ToList();
    }
}

namespace RestaurantApp.Model
{
    public class ClientOrder
    {
        public string Number { get; set; }
        public string StoreName { get; set; }
        public DateTime Date { get; set; }
        public decimal Total { get; set; }
    }
}
