// Stand-in for the restaurant chain's client library: the card's balance, savings, vouchers, movements and challenges.
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        /// <summary>The card balance of the signed-in client; null without a session.</summary>
        public decimal? GetConvertedPoints() => Server.Current.GetBalance(manager.SessionToken);

        /// <summary>What the signed-in client saved with the card; null without a session.</summary>
        public CardStatistic GetCardStatisticDiscounts(bool refresh)
            => Server.Current.GetSavings(manager.SessionToken) is { } savings ? new CardStatistic { Discount = savings } : null;

        /// <summary>Credits the voucher of the code on the signed-in client's card.</summary>
        public ActiveVoucherResult CreateForExternalVoucher(string code, bool refresh)
            => Server.Current.RedeemVoucher(manager.SessionToken, code) ? ActiveVoucherResult.IsValid : ActiveVoucherResult.IsNotValid;

        public IEnumerable<LoyaltyChallenge> GetClientChallenges(bool refresh) => Server.Current.GetChallenges(manager.SessionToken);

        /// <summary>The movements since the date of the card (null: the signed-in client's), newest first.</summary>
        public IEnumerable<LoyaltyTransaction> GetTransactions(string cardCode, DateTime from)
            => Server.Current.GetTransactions(manager.SessionToken, cardCode, from);
    }
}
