// Stand-in for the restaurant chain's client library: sign-up.
using RestaurantApp.Model.UserLogin;
using RestaurantServer;

namespace RestaurantApp
{
    public partial class Manager
    {
        /// <summary>Registers a new client with a new loyalty card; it then signs in with its phone and password.</summary>
        public UserRegisterResult UserRegister(UserLoginRegister user)
            => Server.Current.Register(user) ? UserRegisterResult.Success : UserRegisterResult.UnknownError;
    }
}
