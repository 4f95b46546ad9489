// The server's side of the client's profile: the personal data on the card, the orders placed
// through the app, and deleting the account (the right to be forgotten).
using System.Text.Json;
using RestaurantApp;

namespace RestaurantServer
{
    public partial class Server
    {
        /// <summary>A copy of the signed-in client's card data, as sent to the app; null when the session is not valid.</summary>
        public LoyaltyClient GetCardInfo(string token)
        {
            var client = GetClient(token);
            return client == null ? null : JsonSerializer.Deserialize<LoyaltyClient>(JsonSerializer.Serialize(client));
        }

        /// <summary>
        /// Stores the client's personal data and consents on the signed-in account; the card code and
        /// the phone number stay the account's. False when the session is not valid.
        /// </summary>
        public bool UpdateCardInfo(string token, LoyaltyClient client)
        {
            var account = SessionAccount(token);
            if (account == null || client == null)
                return false;

            var card = JsonSerializer.Deserialize<LoyaltyClient>(JsonSerializer.Serialize(client));
            card.CodCartao = account.Card.CodCartao;
            card.Telemovel = account.Card.Telemovel;
            account.Card = card;
            return true;
        }

        /// <summary>The orders the signed-in client placed through the app, newest first; null when the session is not valid.</summary>
        public List<Order> GetOrders(string token) => SessionAccount(token)?.Orders.OrderByDescending(query => query.Date).ToList();

        /// <summary>
        /// Deletes the signed-in client's account with its card, movements and orders, so its phone
        /// number is unknown afterwards. False when the session is not valid.
        /// </summary>
        public bool ForgetClient(string token)
        {
            var account = SessionAccount(token);
            if (account == null)
                return false;

            resetCodes.Remove(account.Card.Telemovel);
            return accounts.Remove(account);
        }
    }
}
