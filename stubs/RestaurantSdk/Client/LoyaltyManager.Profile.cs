// Stand-in for the restaurant chain's client library: the client's personal data.
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        public LoyaltyClient GetCardInfo() => throw new NotImplementedException();

        public bool UpdateCardInfo(LoyaltyClient client) => throw new NotImplementedException();
    }
}
