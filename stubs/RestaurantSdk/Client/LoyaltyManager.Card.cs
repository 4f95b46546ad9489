// Stand-in for the restaurant chain's client library: the card's balance, savings, vouchers, movements and challenges.
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        public decimal? GetConvertedPoints() => throw new NotImplementedException();

        public CardStatistic GetCardStatisticDiscounts(bool refresh) => throw new NotImplementedException();

        public ActiveVoucherResult CreateForExternalVoucher(string code, bool refresh) => throw new NotImplementedException();

        public IEnumerable<LoyaltyChallenge> GetClientChallenges(bool refresh) => throw new NotImplementedException();

        public IEnumerable<LoyaltyTransaction> GetTransactions(string cardCode, DateTime from) => throw new NotImplementedException();
    }
}
