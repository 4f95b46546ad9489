// Stand-in for the restaurant chain's client library: the loyalty card of the signed-in client,
// answered by the server (Server/).
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        readonly Manager manager;

        internal LoyaltyManager(Manager manager)
        {
            this.manager = manager;
        }

        /// <summary>The signed-in client, or null.</summary>
        public LoyaltyClient Client { get; internal set; }

        public string GetCardForPhone(string phone) => Server.Current.GetCardForPhone(phone);

        /// <summary>Signs in with the password or a one-time code sent by SMS, and keeps the session.</summary>
        public bool Login(string phone, string password)
        {
            var token = Server.Current.Login(phone, password);
            if (token == null)
                return false;
            manager.KeepSession(token);
            Client = Server.Current.GetClient(token);
            return true;
        }

        public bool UserResetPasswordSms(string phone) => Server.Current.SendResetCode(phone);

        /// <summary>Changes the signed-in client's password with the code sent by SMS, and keeps the new session.</summary>
        public ChangePasswordResult ChangePassword(string code, string newPassword)
        {
            var token = Server.Current.ChangePassword(manager.SessionToken, code, newPassword);
            if (token == null)
                return ChangePasswordResult.GeneralError;
            manager.KeepSession(token);
            return ChangePasswordResult.Success;
        }

        /// <summary>True when the phone already has an account; otherwise a sign-up code is sent and given back.</summary>
        public bool UsersExist(string phone, out string validationCode)
        {
            validationCode = Server.Current.SendSignUpCode(phone);
            return validationCode == null;
        }

        public Cms GetCMSByID(int id) => Server.Current.GetCms(id);

        public List<Cms> GetCMS(int parentId, bool refresh) => Server.Current.GetCmsChildren(parentId);
    }
}
