// Stand-in for the restaurant chain's client library: the client's account and the brand texts.
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Manager
    {
        /// <summary>Deletes the signed-in client's account on the server (the right to be forgotten).</summary>
        public bool ForgetClient() => RestaurantServer.Server.Current.ForgetClient(SessionToken);

        public IEnumerable<CmsBooking> GetCms(int brandId, string section) => RestaurantServer.Server.Current.GetBrandTexts(brandId, section);
    }
}
