using System.Reflection;
using Microsoft.Maui.Controls;
using PhoneHost;
using RestaurantApp.Model;
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages;
using SelsaRio.Pages.Order;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        const string Client = "912345678", Password = "Selsa2026";

        [Fact]
        public void StartShowsLoginOrSendsAnOldVersionToTheStore()
        {
            using var phone = Phone.Start();
            Assert.Contains("[1] button \"Entrar\" #Button_Login", phone.Screen);
            Assert.Contains("[2] button \"Registar\" #Button_SignUp", phone.Screen);

            Environment.SetEnvironmentVariable("RESTAURANT_MIN_APP_VERSION", "9.0");
            try
            {
                phone.Restart();
            }
            finally
            {
                Environment.SetEnvironmentVariable("RESTAURANT_MIN_APP_VERSION", null);
            }
            Assert.Contains("Atualização", phone.Screen);
            phone.Tap("OK");
            Assert.Equal(["market://details?id=SelsaRio"], phone.Launched);
            Assert.IsType<MainPage>(phone.CurrentPage);
        }

        [Fact]
        public void SavedSessionStartsOnHighlights()
        {
            using var phone = Phone.Start();
            Assert.True(ApplicationManager.Instance.LoyaltyManager.Login(Client, Password));

            phone.Restart();

            Assert.IsType<HighlightsPage>(phone.CurrentPage);
        }

        [Fact]
        public void NavigateToPagePassesItsQueryAndGoesBack()
        {
            using var phone = Phone.Start();
            phone.Tap("Button_Login");
            phone.Type("PhoneNumberEntry", Client);
            phone.Enter("PhoneNumberEntry");
            Assert.Equal(Client, Assert.IsType<LoginPasswordPage>(phone.CurrentPage).UserPhoneNumber);

            phone.Tap("Back_Arrow_Button");

            Assert.IsType<LoginPhoneNumberPage>(phone.CurrentPage);
        }

        /// <summary>
        /// Every registered route opens its page, logged in and with what its callers pass, and the
        /// page loads without a crash.
        /// </summary>
        [Fact]
        public void EveryRouteOpensItsPage()
        {
            using var phone = Phone.Start();
            Assert.True(ApplicationManager.Instance.LoyaltyManager.Login(Client, Password));
            var routes = (HashSet<string>)typeof(Routing).GetMethod("GetRouteKeys", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, null)!;
            Assert.NotEmpty(routes);

            foreach (var route in routes.ToList())
            {
                phone.Restart();
                phone.Go(route, Query(route).ToDictionary(query => query.Key, query => query.Value()));

                var page = Assert.IsAssignableFrom<ContentPage>(phone.CurrentPage);
                Assert.Equal(route, page.GetType().Name);
                Assert.True(page.Content != null || page.GetType().GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic) == null, route + " was not built");
            }
        }

        /// <summary>The parameters the route's callers pass, from the server's data.</summary>
        static Dictionary<string, Func<object>> Query(string route)
        {
            var manager = ApplicationManager.Instance;
            StoreLocationDataTemplate Restaurant()
            {
                // As the store map leaves it: a cart at the chosen store.
                manager.CreateCart(1);
                ApplicationManager.Store = manager.GetStore(1);
                return OrderMainPage.ChosenRestaurant = StoreLocationDataTemplate.GetStoreLocations([ApplicationManager.Store]).Result[0];
            }
            return route switch
            {
                "LoginPasswordPage" or "PasswordRecoveryCodePage" => new() { ["UserPhoneNumber"] = () => Client },
                "PasswordRecoveryPasswordPage" => new() { ["UserPhoneNumber"] = () => Client, ["CodePassword"] = () => "1234" },
                "HighlightsInfoPage" => new() { ["SelectedHighlight"] = () => new HighlightDataTemplate(manager.LoyaltyManager.GetCMS(HighlightDataTemplate.HomePageParent, true)[0]) },
                "CouponDetailsPage" => new() { ["SelectedChallenge"] = () => new ChallengeModel(manager.LoyaltyManager.GetClientChallenges(true).First()) },
                "OrderMainPage" or "OrderChosenMenuPage" or "OrderSummaryPage" or "OrderSuccessfulPage" or "SibsCardPaymentPage" or "MBWayPaymentPage" => new()
                {
                    ["ChosenRestaurant"] = Restaurant,
                    ["ChosenProductObject"] = () => manager.GetProductFamilies(ApplicationManager.Store, false, (int)manager.CurrentCart.DeliveryType, false, false, false)
                        .SelectMany(query => query.Products).First(query => query.IsMenu),
                    ["ChosenPaymentMethod"] = () => ApplicationManager.Store.PaymentMethods.First(query => query.MethodType == PaymentMethodStore.PayMethodType.ONLINE),
                },
                _ => new(),
            };
        }

        [Theory]
        [InlineData("123456789", true)]
        [InlineData("500000000", true)]
        [InlineData("123456788", false)]
        [InlineData("12345678", false)]
        [InlineData("12345678A", false)]
        [InlineData(null, false)]
        public void PortugueseTaxIdNeedsNineDigitsAndItsCheckDigit(string? nif, bool valid)
        {
            Assert.Equal(valid, Utils.ValidatePortugueseTaxId(nif));
        }

        [Theory]
        [InlineData("cliente@selsario.pt", true)]
        [InlineData("cliente@selsario", false)]
        [InlineData("cliente selsario.pt", false)]
        [InlineData("Cliente <cliente@selsario.pt>", false)]
        [InlineData(null, false)]
        public void EmailNeedsOneAddressWithADomain(string? email, bool valid)
        {
            Assert.Equal(valid, Utils.IsValidEmail(email));
        }
    }
}
