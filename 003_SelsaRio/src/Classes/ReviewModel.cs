/*
 * Presents one loyalty transaction as a review entry: store, date, amount paid in pt-PT currency,
 * one star flag per rating step and whether it can still be rated.
 */
using RestaurantApp;
using WinRestBooking.Unified;

namespace SelsaRio.Classes
{
    public class ReviewModel
    {
        public LoyaltyTransaction Transaction { get; private set; }
        public string StoreName { get { return Transaction.LOJA; } }
        public string Date { get { return Transaction.DATAHORA.ToString("dd-MM-yyyy"); } }
        public string Total { get { return UnifiedUtils.GetCurrencyString(Transaction.Valor_pago, "pt-PT", false); } }
        /// <summary>
        /// Star n shows when the rating is at least n, so a rating of 3 lights stars 1 to 3; a null
        /// transaction lights none.
        /// </summary>
        public bool ShowStar_1 { get { return Transaction?.Classificacao >= 1; } }
        public bool ShowStar_2 { get { return Transaction?.Classificacao >= 2; } }
        public bool ShowStar_3 { get { return Transaction?.Classificacao >= 3; } }
        public bool ShowStar_4 { get { return Transaction?.Classificacao >= 4; } }
        public bool ShowStar_5 { get { return Transaction?.Classificacao >= 5; } }
        /// <summary>
        /// Rating stays open for transactions dated within the last five days, counted to the
        /// current moment, that have no rating yet (0 or less).
        /// </summary>
        public bool CanRate { get { return Transaction.DATAHORA >= DateTime.Now.AddDays(-5) && Transaction?.Classificacao <= 0; } }
        public ReviewModel(LoyaltyTransaction transaction)
        {
            Transaction = transaction;
        }
    }
}
