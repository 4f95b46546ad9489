// The server's accounts: clients with their loyalty card, password, one-time SMS codes and sessions.
using System.Security.Cryptography;
using System.Text;
using RestaurantApp;
using RestaurantApp.Model.UserLogin;
using WinRestBooking.Unified;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly List<Account> accounts = LoadAccounts();
        readonly Dictionary<string, OneTimeCode> resetCodes = new();

        /// <summary>The data's accounts, with the dates of their movements and orders counted back from today.</summary>
        static List<Account> LoadAccounts()
        {
            var accounts = Load<List<Account>>("clients.json");
            foreach (var account in accounts)
            {
                account.Movements.ForEach(query => query.Date = DateTime.Today.AddDays(-query.DaysAgo) + query.Time);
                account.Orders.ForEach(query => query.Date = DateTime.Today.AddDays(-query.DaysAgo) + query.Time);
            }
            return accounts;
        }

        /// <summary>
        /// Records a purchase on the card: what was paid, the card balance spent on it, and the
        /// balance it earns (BalanceRate of what was paid).
        /// </summary>
        public Movement RecordPurchase(Account account, string store, decimal paid, decimal balanceUsed)
        {
            var movement = new Movement
            {
                Id = accounts.SelectMany(query => query.Movements).Select(query => query.Id).DefaultIfEmpty().Max() + 1,
                Store = store,
                Date = DateTime.Now,
                Paid = paid,
                BalanceUsed = balanceUsed,
                BalanceEarned = Math.Round(paid * settings.BalanceRate, 2),
            };
            account.Movements.Add(movement);
            return movement;
        }

        /// <summary>The account whose card has this phone number, or null.</summary>
        public Account FindAccount(string phone) => accounts.FirstOrDefault(query => query.Card.Telemovel == phone);

        public string GetCardForPhone(string phone) => FindAccount(phone)?.Card.CodCartao;

        /// <summary>
        /// A session token for the phone's account when the password, or an unused one-time code
        /// sent to it, is right; otherwise null. A token stays valid until the password changes.
        /// </summary>
        public string Login(string phone, string password)
        {
            var account = FindAccount(phone);
            if (account == null || string.IsNullOrEmpty(password))
                return null;
            if (password != account.Password)
            {
                if (!resetCodes.TryGetValue(phone, out var code) || code.Code != password || code.UsedToLogin)
                    return null;
                code.UsedToLogin = true;
            }
            return SessionToken(account);
        }

        /// <summary>The client signed in with the token, or null when it is no longer valid.</summary>
        public LoyaltyClient GetClient(string token) => SessionAccount(token)?.Card;

        Account SessionAccount(string token) => token == null ? null : accounts.FirstOrDefault(query => SessionToken(query) == token);

        string SessionToken(Account account)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(settings.SessionSecret));
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(account.Card.CodCartao + ":" + account.Password)));
        }

        /// <summary>Sends a new one-time code to a known phone; false for an unknown one.</summary>
        public bool SendResetCode(string phone)
        {
            if (FindAccount(phone) == null)
                return false;
            var code = new OneTimeCode { Code = NewCode() };
            resetCodes[phone] = code;
            SendSms(phone, $"O seu código de recuperação é {code.Code}");
            return true;
        }

        /// <summary>
        /// Sets a new password for the client signed in with the code that was sent to it; the code
        /// is used up. Gives back the client's new session token, or null when nothing changed.
        /// </summary>
        public string ChangePassword(string token, string code, string newPassword)
        {
            var account = SessionAccount(token);
            if (account == null || string.IsNullOrEmpty(newPassword)
                || !resetCodes.TryGetValue(account.Card.Telemovel, out var sent) || sent.Code != code || !sent.UsedToLogin)
                return null;
            resetCodes.Remove(account.Card.Telemovel);
            account.Password = newPassword;
            return SessionToken(account);
        }

        /// <summary>
        /// Sends a new sign-up code to a phone that has no account and gives it back; null for a
        /// phone that has one.
        /// </summary>
        public string SendSignUpCode(string phone)
        {
            if (FindAccount(phone) != null)
                return null;
            var code = NewCode();
            SendSms(phone, $"O seu código de registo é {code}");
            return code;
        }

        /// <summary>
        /// Stores a new client with a new card, coded as the data's: 2800 and the phone number.
        /// False for an invalid phone, a phone that already has an account, or no password.
        /// </summary>
        public bool Register(UserLoginRegister user)
        {
            if (!UnifiedUtils.ValidatePortuguesePhoneNumber(user.PhoneNumber) || FindAccount(user.PhoneNumber) != null
                || string.IsNullOrEmpty(user.Password))
                return false;
            accounts.Add(new Account
            {
                Card = new LoyaltyClient
                {
                    CodCartao = "2800" + user.PhoneNumber,
                    Nome = user.Name,
                    Email = user.Email,
                    Telemovel = user.PhoneNumber,
                    Contribuinte = user.TaxID,
                    Dn = user.Birthdate,
                },
                Password = user.Password,
            });
            return true;
        }

        static string NewCode() => RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");

        public class Account
        {
            public LoyaltyClient Card { get; set; }
            public string Password { get; set; }

            /// <summary>Purchases on the card, in stores and through the app.</summary>
            public List<Movement> Movements { get; set; } = new();

            /// <summary>Balance put on the card other than by purchases (vouchers).</summary>
            public List<Credit> Credits { get; set; } = new();

            /// <summary>Orders placed through the app.</summary>
            public List<Order> Orders { get; set; } = new();
        }

        public class Movement
        {
            public long Id { get; set; }
            public string Store { get; set; }

            /// <summary>In the data: days before today, and the time of day.</summary>
            public int DaysAgo { get; set; }
            public TimeSpan Time { get; set; }

            public DateTime Date { get; set; }
            public decimal Paid { get; set; }
            public decimal BalanceUsed { get; set; }
            public decimal BalanceEarned { get; set; }

            /// <summary>The client's rating of the visit, 1 to 5; null while not rated.</summary>
            public int? Rating { get; set; }
        }

        public class Credit
        {
            public string Voucher { get; set; }
            public decimal Value { get; set; }
            public DateTime Date { get; set; }
        }

        public class Order
        {
            public string Number { get; set; }
            public long StoreId { get; set; }
            public string StoreName { get; set; }
            public int DaysAgo { get; set; }
            public TimeSpan Time { get; set; }
            public DateTime Date { get; set; }
            public decimal Total { get; set; }
            public decimal Paid { get; set; }
            public decimal BalanceUsed { get; set; }
            public string DeliveryType { get; set; }
            public string TaxNumber { get; set; }
        }

        class OneTimeCode
        {
            public string Code { get; set; }
            public bool UsedToLogin { get; set; }
        }
    }
}
