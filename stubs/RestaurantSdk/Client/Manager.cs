// Stand-in for the restaurant chain's client library: the app's connection to the server (Server/),
// with the logged-in session, the stores, the catalogue and the cart.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using RestaurantApp.Model;
using RestaurantApp.Model.UserLogin;
using RestaurantServer;

namespace RestaurantApp
{
    public partial class Manager
    {
        const string SessionKey = "restaurant_session";

        public enum PlatformEnum
        {
            ANDROID,
            IOS,
        }

        /// <summary>Connects to the server; throws when it cannot be reached.</summary>
        public Manager()
        {
            LoyaltyManager = new Loyalty.LoyaltyManager(this);
            _ = Server.Current;
        }

        public Loyalty.LoyaltyManager LoyaltyManager { get; }

        public Model.Cart CurrentCart { get; private set; }

        internal string SessionToken { get; set; }

        public bool AppValidateMinVersion(PlatformEnum platform)
        {
            return AppInfo.Current.Version >= Server.Current.MinimumAppVersion(platform.ToString());
        }

        /// <summary>
        /// With useStoredSession, signs in again with the session this phone keeps; true when a
        /// client is signed in afterwards.
        /// </summary>
        public bool UserLogin(bool useStoredSession, bool refresh)
        {
            if (useStoredSession)
                SessionToken = SecureStorage.Default.GetAsync(SessionKey).GetAwaiter().GetResult();
            LoyaltyManager.Client = SessionToken == null ? null : Server.Current.GetClient(SessionToken);
            if (LoyaltyManager.Client == null)
                UserLogout();
            return LoyaltyManager.Client != null;
        }

        internal void KeepSession(string token)
        {
            SessionToken = token;
            SecureStorage.Default.SetAsync(SessionKey, token).GetAwaiter().GetResult();
            SecureStorage.Default.SetAsync("auth_token", token).GetAwaiter().GetResult();
            SecureStorage.Default.SetAsync("conekta_customer_id", Server.Current.GetClient(token).CodCartao).GetAwaiter().GetResult();
        }

        public void UserLogout()
        {
            SessionToken = null;
            LoyaltyManager.Client = null;
            SecureStorage.Default.Remove(SessionKey);
            SecureStorage.Default.Remove("auth_token");
            SecureStorage.Default.Remove("conekta_customer_id");
        }
    }
}

namespace WinRestBooking
{
    /// <summary>The booking flavour of the manager that the app is built on.</summary>
    public class WinRestBookingManager : RestaurantApp.Manager
    {
    }
}
