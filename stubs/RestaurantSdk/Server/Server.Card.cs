// The server's loyalty card: balance and savings from the client's movements and credits, the
// vouchers that credit the card (Data/vouchers.json) and the challenges whose progress is counted
// from the client's activity (Data/challenges.json).
using RestaurantApp;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly List<Voucher> vouchers = Load<List<Voucher>>("vouchers.json");
        readonly List<Challenge> challenges = Load<List<Challenge>>("challenges.json");

        /// <summary>The card balance: Σ BalanceEarned − Σ BalanceUsed of the movements + Σ Value of the credits.</summary>
        public static decimal Balance(Account account)
            => account.Movements.Sum(query => query.BalanceEarned - query.BalanceUsed) + account.Credits.Sum(query => query.Value);

        /// <summary>What the client saved with the card: Σ BalanceUsed of the movements.</summary>
        public static decimal Savings(Account account) => account.Movements.Sum(query => query.BalanceUsed);

        /// <summary>The balance of the client signed in with the token; null without a session.</summary>
        public decimal? GetBalance(string token) => SessionAccount(token) is { } account ? Balance(account) : null;

        /// <summary>The savings of the client signed in with the token; null without a session.</summary>
        public decimal? GetSavings(string token) => SessionAccount(token) is { } account ? Savings(account) : null;

        /// <summary>
        /// Credits the card with the value of a voucher of the data; false for an unknown code, a
        /// code this client already used, or no session.
        /// </summary>
        public bool RedeemVoucher(string token, string code)
        {
            var account = SessionAccount(token);
            var voucher = vouchers.FirstOrDefault(query => query.Code == code);
            if (account == null || voucher == null || account.Credits.Any(query => query.Voucher == voucher.Code))
                return false;
            account.Credits.Add(new Credit { Voucher = voucher.Code, Value = voucher.Value, Date = DateTime.Now });
            return true;
        }

        /// <summary>
        /// The movements of the signed-in client's card since the date, newest first; empty without a
        /// session or for another card.
        /// </summary>
        public List<LoyaltyTransaction> GetTransactions(string token, string cardCode, DateTime from)
        {
            var account = SessionAccount(token);
            if (account == null || (cardCode != null && cardCode != account.Card.CodCartao))
                return new();
            return account.Movements.Where(query => query.Date >= from).OrderByDescending(query => query.Date)
                .Select(query => new LoyaltyTransaction
                {
                    COD_TRANSACCAO = query.Id,
                    LOJA = query.Store,
                    DATAHORA = query.Date,
                    Valor_pago = query.Paid,
                    Desconto = query.BalanceUsed,
                    Classificacao = query.Rating,
                }).ToList();
        }

        /// <summary>The challenges with the signed-in client's progress; null without a session.</summary>
        public List<LoyaltyChallenge> GetChallenges(string token)
        {
            var account = SessionAccount(token);
            return account == null ? null : challenges.Select(query => new LoyaltyChallenge
            {
                Id = query.Id,
                Title = query.Title,
                Description = query.Description,
                Image = query.Image,
                Points = query.Points,
                Current = query.Progress(account),
                Target = query.Target,
            }).ToList();
        }

        class Voucher
        {
            public string Code { get; set; }
            public decimal Value { get; set; }
        }

        enum ChallengeKind
        {
            /// <summary>Purchases on the card, in any store.</summary>
            Visits,
            /// <summary>Whole euros paid in all purchases.</summary>
            Spent,
            /// <summary>Purchases in the challenge's store.</summary>
            StoreVisits,
        }

        class Challenge
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Image { get; set; }
            public int Points { get; set; }
            public ChallengeKind Kind { get; set; }
            public string Store { get; set; }
            public int Target { get; set; }

            public int Progress(Account account) => Kind switch
            {
                ChallengeKind.Visits => account.Movements.Count,
                ChallengeKind.Spent => (int)account.Movements.Sum(query => query.Paid),
                _ => account.Movements.Count(query => query.Store == Store),
            };
        }
    }
}
