// Stand-in for the restaurant chain's server, which cannot be had. It runs in process: its state
// (clients, SMS codes, carts, orders, ratings) lives in memory for the run and is loaded at start
// from the JSON files in Data/ beside it. SMS texts are "sent" by printing them on standard output.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RestaurantServer
{
    public partial class Server
    {
        static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        static Server current;

        /// <summary>The running server, started on first use.</summary>
        public static Server Current => current ??= new Server();

        /// <summary>Starts the server again from its data files, dropping what the run changed.</summary>
        public static void Restart() => current = new Server();

        readonly Settings settings = Load<Settings>("settings.json");

        static T Load<T>(string file)
            => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)), JsonOptions);

        /// <summary>Sends an SMS to the phone: here it is printed.</summary>
        static void SendSms(string phone, string text) => Console.WriteLine($"SMS to {phone}: {text}");

        /// <summary>
        /// The lowest app version the server accepts on the platform: the data's, raised by the
        /// RESTAURANT_MIN_APP_VERSION setting.
        /// </summary>
        public Version MinimumAppVersion(string platform)
        {
            var minimum = Version.Parse(settings.MinimumAppVersions[platform]);
            var setting = Environment.GetEnvironmentVariable("RESTAURANT_MIN_APP_VERSION");
            return setting != null && Version.Parse(setting) > minimum ? Version.Parse(setting) : minimum;
        }

        class Settings
        {
            public Dictionary<string, string> MinimumAppVersions { get; set; }
            public string SessionSecret { get; set; }
            public decimal BalanceRate { get; set; }
        }
    }
}
