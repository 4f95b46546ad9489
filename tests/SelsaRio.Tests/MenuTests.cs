/*
 * Tests composing menus on the ordering pages. A menu opens at its first level of options, and
 * each choice leads to the next level. A sub-menu option asks for its own choices, and the last
 * level either adds the menu or offers ingredient personalization. The tests reuse OrderTests'
 * OpenStore, AddProduct and Number helpers. They check the result against the app's current cart,
 * whose lines link each chosen product to its parent line through ParentId and MenuLevel.
 */
using PhoneHost;
using RestaurantApp.Model;
using SelsaRio.Core;
using static SelsaRio.Tests.OrderTests;

namespace SelsaRio.Tests
{
    /// <summary>Ordering, part 2: composing a menu with its levels, options and ingredients (issue 11).</summary>
    [Collection("Phone")]
    public class MenuTests
    {
        /// <summary>
        /// The app-wide cart that the order pages fill.
        /// </summary>
        static Cart Cart => ApplicationManager.Instance.CurrentCart;

        /// <summary>Taps each option's button once it shows (the page loads its levels in the background).</summary>
        static void Choose(Phone phone, params string[] options)
        {
            // Waits for the option's text to show, then taps the first image button on or after
            // that line.
            foreach (var option in options)
                phone.Tap(Number(phone.WaitFor(option), option, "imagebutton"));
        }

        /// <summary>Each line as "parent&gt;level:name", in the cart's order.</summary>
        static string[] Lines() => Cart.Lines.Select(query => $"{Cart.Lines.FirstOrDefault(parent => parent.Id == query.ParentId)?.ProductName}>{query.MenuLevel}:{query.ProductName}").ToArray();

        [Fact]
        public void MenuOpensAtItsFirstLevelWithItsOptions()
        {
            using var phone = OpenStore();

            AddProduct(phone, "MENUS", "MENU SELSA");

            var screen = phone.WaitFor("Escolha a bebida");
            Assert.IsType<Pages.Order.OrderChosenMenuPage>(phone.CurrentPage);
            Assert.Contains("SOBREMESA + BEBIDA\n  +1,50 €", screen);
        }

        [Fact]
        public void LevelsFollowTheChoicesBackClearsOneAndTheLastWithoutIngredientsAddsTheMenu()
        {
            using var phone = OpenStore();
            AddProduct(phone, "MENUS", "MENU LANCHE");

            Choose(phone, "CAFÉ");
            Assert.Contains("Sobremesa", phone.Screen);
            // Going back after the first choice drops it, so the later choices start again at
            // level 1 and no coffee reaches the cart.
            phone.Tap("Back_Arrow");
            Choose(phone, "ÁGUA", "GELADO");

            // The header shows 1 item and 3,50, so the menu's choices add nothing to its price.
            Assert.Contains("\n  1\n  3,50\n", phone.WaitFor("MENU LANCHE | 3,50 €"));
            // Only one order main page remains on the stack after the menu pages close.
            Assert.Single(phone.CurrentPage!.Navigation.NavigationStack.OfType<Pages.Order.OrderMainPage>());
            // The menu line has no parent, so it reads ">:" with an empty level. The chosen items
            // follow at levels 1 and 2.
            Assert.Equal(new[] { ">:Menu Lanche", "Menu Lanche>1:Água", "Menu Lanche>2:Gelado" }, Lines());
        }

        [Fact]
        public void BottomBarOnTheMenuPageAsksBeforeDroppingTheCart()
        {
            using var phone = OpenStore();
            AddProduct(phone, "BEBIDAS", "ÁGUA");
            AddProduct(phone, "MENUS", "MENU LANCHE");
            phone.WaitFor("CAFÉ");

            phone.Tap("MenuButton_Profile");
            // Answering no keeps the menu page and the cart. Answering yes goes home and empties
            // the cart.
            phone.Tap("Não");
            Assert.IsType<Pages.Order.OrderChosenMenuPage>(phone.CurrentPage);
            phone.Tap("MenuButton_Home");
            phone.Tap("Sim");

            Assert.Equal("HighlightsPage", phone.CurrentPage?.GetType().Name);
            Assert.Empty(Cart.Lines);
        }

        [Fact]
        public void SubMenuTakesItsSingleOptionAndBringsItsChoiceBack()
        {
            using var phone = OpenStore();
            AddProduct(phone, "MENUS", "MENU SELSA");

            // The sub-menu's dessert line appears without a tap because it is its single option.
            // Only the second drink is chosen.
            Choose(phone, "SOBREMESA + BEBIDA");
            Assert.Contains("Escolha a segunda bebida", phone.WaitFor("REFRIGERANTE"));
            Choose(phone, "REFRIGERANTE");
            Assert.Contains("Escolha o acompanhamento", phone.WaitFor("BATATA FRITA"));
            Choose(phone, "BATATA FRITA", "SELSA FRANGO");
            phone.Tap("Dont_Customize_Button");

            // 11,00 is the 9,50 menu plus the sub-menu's +1,50.
            Assert.Equal(11.00m, Cart.Total);
            Assert.Equal(new[] { ">:Menu Selsa", "Menu Selsa>1:Sobremesa + Bebida", "Sobremesa + Bebida>1:Gelado",
                "Sobremesa + Bebida>2:Refrigerante", "Menu Selsa>2:Batata Frita", "Menu Selsa>3:Selsa Frango" }, Lines());
        }

        [Fact]
        public void PersonalizedIngredientsGoOnTheBurgerAndArePriced()
        {
            using var phone = OpenStore();
            AddProduct(phone, "MENUS", "MENU SELSA");
            Choose(phone, "ÁGUA", "BATATA DOCE FRITA", "SELSA BURGER");

            phone.Tap("Personalize_Product_Button");
            // Adds one of the first ingredient and removes the second. The header then reads 11,00
            // against the menu's 9,50, ingredient 505 ends at quantity 1 and 503 ends at 0.
            phone.Tap(Number(phone.Screen, "Bacon", "imagebutton product_add_icon"));
            phone.Tap(Number(phone.Screen, "Cebola", "imagebutton product_decrease_icon"));
            phone.Tap("FinishIngredientPersonalization_Button");

            Assert.Contains("\n  1\n  11,00\n", phone.WaitFor("MENU SELSA | 9,50 €"));
            var burger = Cart.Lines.Single(query => query.ProductName == "Selsa Burger").ProductIngredients;
            Assert.Equal((1, 0), (burger.Single(query => query.ProductIngredientID == 505).Quantity, burger.Single(query => query.ProductIngredientID == 503).Quantity));
        }

        [Fact]
        public void NutritionInfoShowsTheValuesOrSaysThereAreNone()
        {
            using var phone = OpenStore();
            AddProduct(phone, "MENUS", "MENU SELSA");
            Choose(phone, "ÁGUA", "BATATA FRITA", "SELSA BURGER");
            phone.Tap("Nutricional_Info_Button");
            Assert.Contains("1050 Kcal", phone.Screen);

            phone.Back();
            phone.Tap("Dont_Customize_Button");
            // The second menu's chosen product has no nutrition data, so its info page shows the
            // empty text instead of calories.
            AddProduct(phone, "MENUS", "MENU FRANGO");
            Choose(phone, "ÁGUA", "SELSA FRANGO");
            phone.Tap("Nutricional_Info_Button");
            Assert.Contains("Não existe informação nutricional", phone.Screen);
        }

        [Fact]
        public void ComposingAMenuAgainReplacesItsLines()
        {
            using var phone = OpenStore();
            AddProduct(phone, "MENUS", "MENU LANCHE");
            Choose(phone, "CAFÉ", "FRUTA DA ÉPOCA");
            phone.WaitFor("MENU LANCHE | 3,50 €");

            // Composing the same menu again must leave only the new lines, not both sets.
            AddProduct(phone, "MENUS", "MENU LANCHE");
            Choose(phone, "ÁGUA", "GELADO");
            phone.WaitFor("MENU LANCHE | 3,50 €");

            Assert.Equal(new[] { ">:Menu Lanche", "Menu Lanche>1:Água", "Menu Lanche>2:Gelado" }, Lines());
        }
    }
}
