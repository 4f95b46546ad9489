// Stand-in for the restaurant chain's client library: the client's account and the brand texts.
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Manager
    {
        public bool ForgetClient() => throw new NotImplementedException();

        public IEnumerable<CmsBooking> GetCms(int brandId, string section) => RestaurantServer.Server.Current.GetBrandTexts(brandId, section);
    }
}
