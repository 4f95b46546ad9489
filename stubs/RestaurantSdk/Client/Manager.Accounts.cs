// Stand-in for the restaurant chain's client library: sign-up.
using RestaurantApp.Model.UserLogin;

namespace RestaurantApp
{
    public partial class Manager
    {
        public UserRegisterResult UserRegister(UserLoginRegister user) => throw new NotImplementedException();
    }
}
