/*
 * Tests the first ordering steps: the store list with its open state and hours, choosing take-away
 * or eat-in, browsing the store's categories, product info and adding plain products to the cart.
 * It also covers the confirmation shown when leaving with a cart. Number, OpenStore and AddProduct
 * are shared with MenuTests. They find elements by the bracketed number next to their kind in the
 * phone's screen text, so taps follow the screen as it is drawn.
 */
using System.Text.RegularExpressions;
using PhoneHost;
using RestaurantApp.Cart;
using RestaurantApp.Model;
using RestaurantServer;
using SelsaRio.Core;

namespace SelsaRio.Tests
{
    /// <summary>Ordering, part 1: stores, order type, the store's menu and plain products (issue 10).</summary>
    [Collection("Phone")]
    public class OrderTests
    {
        /// <summary>The number of the first element of the kind on or after the line that shows the text.</summary>
        internal static string Number(string screen, string text, string kind)
        {
            // Finds the first line that holds the text, then scans from there for a marker such as
            // "[12] tap" and returns its digits, here "12". First throws when no such marker
            // follows.
            var lines = screen.Split('\n');
            var start = Array.FindIndex(lines, query => query.Contains(text));
            Assert.True(start >= 0, $"\"{text}\" is not on the screen:\n{screen}");
            return lines.Skip(start).Select(query => Regex.Match(query, $@"\[(\d+)\] {kind}")).First(query => query.Success).Groups[1].Value;
        }

        /// <summary>The store taken by tapping its row and the order type's icon (Saldanha takes away only, at any hour).</summary>
        internal static Phone OpenStore(string storeName = "Selsa Rio Saldanha")
        {
            var phone = Phone.Start();
            phone.Go("OrdersMapPage");
            phone.Tap(Number(phone.Screen, storeName, "tap"));
            // Eat-in is taken when the store offers it, and take-away otherwise.
            phone.Tap(phone.Screen.Contains("#EatInRestaurant_Button") ? "EatInRestaurant_Button" : "TakeAway_Button");
            return phone;
        }

        internal static void AddProduct(Phone phone, string category, string product)
        {
            // The category's position in this fixed list is the header index to select. An unknown
            // name gives -1.
            phone.Select("MenusHeader_CollectionView", Array.IndexOf(new[] { "MENUS", "HAMBÚRGUERES", "ACOMPANHAMENTOS", "BEBIDAS", "SOBREMESAS" }, category));
            phone.Tap(Number(phone.Screen, product, "imagebutton"));
        }

        static Cart Cart => ApplicationManager.Instance.CurrentCart;

        [Fact]
        public void StoreListShowsEachStoreOpenOrClosedNowWithTodaysHours()
        {
            using var phone = Phone.Start();
            phone.Go("OrdersMapPage");

            var lines = phone.Screen.Split('\n');
            foreach (var store in Server.Current.GetStores())
                Assert.Contains(lines, query => query.Contains(store.entity.Name) && query.Contains(store.isOpen ? "| ABERTO" : "| FECHADO"));
            // The Colombo line shows a 0m distance and ends with today's hours, 10:00 to 23:00.
            Assert.Contains(lines, query => query.Contains("Selsa Rio Colombo") && query.Contains("1500-392 Lisboa | 0m") && query.EndsWith("| 10:00 - 23:00\""));

            // A store without a zip code is listed with its street as it is.
            var stores = Server.Current.GetStores();
            // Both an empty and a null zip code must give the street alone.
            stores[0].address.ZipCode = "";
            stores[1].address.ZipCode = null;
            // Calls the template directly, without the phone, on the edited server stores.
            var listed = Classes.StoreLocationDataTemplate.GetStoreLocations(stores).Result;
            Assert.Equal(new[] { "Av. Lusíada, Centro Colombo, loja 0.123", "Av. Fontes Pereira de Melo 42" }, listed.Take(2).Select(query => query.Address));
        }

        [Fact]
        public void TakeAwayChoiceMakesATakeAwayCartForTheStore()
        {
            using var phone = Phone.Start();
            phone.Go("OrdersMapPage");
            phone.Tap(Number(phone.Screen, "Selsa Rio Saldanha", "tap"));
            Assert.Contains("Para levar", phone.Screen);
            Assert.DoesNotContain("No restaurante", phone.Screen);

            phone.Tap("TakeAway_Button");

            Assert.Contains("Av. Fontes Pereira de Melo 42", phone.WaitFor("MENU SELSA | 9,50 €"));
            // Saldanha is store 2. The cart keeps that store and the take-away type, and the app's
            // current store matches.
            Assert.Equal((2L, DeliveryTypeEnum.TakeAway, 2L), (Cart.StoreId, Cart.DeliveryType, ApplicationManager.Store.store.StoreID));
        }

        [Fact]
        public void CategoryShowsItsAndItsSubFamilysProductsOnceOnEveryVisit()
        {
            using var phone = OpenStore();
            // Index 3 is drinks and 0 is menus. Coming back to drinks must not duplicate its
            // products, so coffee appears once.
            phone.Select("MenusHeader_CollectionView", 3);
            phone.Select("MenusHeader_CollectionView", 0);
            phone.Select("MenusHeader_CollectionView", 3);

            var screen = phone.Screen;
            Assert.Contains("ÁGUA | 1,20 €", screen);
            Assert.Single(Regex.Matches(screen, "CAFÉ"));
        }

        [Fact]
        public void ProductInfoShowsItsDescription()
        {
            using var phone = OpenStore();
            phone.Select("MenusHeader_CollectionView", 1);

            // Tapping a product's text opens its info page.
            phone.Tap("SELSA BURGER | 6,50 €");

            Assert.Contains("Hambúrguer de novilho em pão brioche", phone.Screen);
        }

        [Fact]
        public void AddingProductsCountsThemInTheHeaderAndEnablesFinalize()
        {
            using var phone = OpenStore();
            Assert.Contains("#FinalizeOrder_Button (disabled)", phone.Screen);

            AddProduct(phone, "HAMBÚRGUERES", "SELSA BURGER");
            AddProduct(phone, "HAMBÚRGUERES", "SELSA BURGER");
            AddProduct(phone, "BEBIDAS", "CAFÉ");

            var screen = phone.Screen;
            // Two burgers at 6,50 and one coffee at 0,80 make 13,80, with 3 items in the header.
            Assert.Contains("\n  3\n  13,80\n", screen);
            Assert.DoesNotContain("#FinalizeOrder_Button (disabled)", screen);
            Assert.Equal(new[] { "Selsa Burger", "Selsa Burger", "Café" }, Cart.Lines.Select(query => query.ProductName));
        }

        [Fact]
        public void AddingInAClosedStoreIsRefused()
        {
            using var phone = Phone.Start();
            phone.Go("OrdersMapPage");
            // Takes whichever store the server reports as closed at this moment.
            var closedStore = Server.Current.GetStores().First(query => !query.isOpen).entity.Name;
            phone.Tap(Number(phone.Screen, closedStore, "tap"));
            phone.Tap("TakeAway_Button");

            AddProduct(phone, "HAMBÚRGUERES", "SELSA BURGER");

            // The add is refused with a popup, and the cart stays empty.
            Assert.Contains("O restaurante encontra-se fechado", phone.Screen);
            Assert.Empty(Cart.Lines);
        }

        [Fact]
        public void LeavingWithACartAsksAndOnlyYesEmptiesIt()
        {
            using var phone = OpenStore();
            AddProduct(phone, "HAMBÚRGUERES", "SELSA FRANGO");

            // Back asks first. Answering no keeps the page and the one line.
            phone.Tap("Back_Arrow");
            phone.Tap("Não");
            Assert.IsType<Pages.Order.OrderMainPage>(phone.CurrentPage);
            Assert.Single(Cart.Lines);

            phone.Tap("MenuButton_Home");
            phone.Tap("Sim");
            Assert.Equal("HighlightsPage", phone.CurrentPage?.GetType().Name);
            Assert.Empty(Cart.Lines);
        }
    }
}
