/*
 * Drives the step-by-step choice of a menu's options on the order page. A tap on an option reaches
 * GoNextStep, which marks the option selected and refreshes the totals. Once the current level is
 * satisfied, it advances SelectedLevelIndex and resolves any level with a single option, often by
 * adding that option to the cart and recursing. MenuLevelsCollection and MenuPagesCollection are
 * indexed in parallel, so SelectedLevelIndex picks both the level and its page. At the last level
 * the choices go to a MenuCompleted handler, or they lead through ingredient customization to
 * FinishMenus. The back arrow walks the levels backwards; the load and appear events start
 * LoadMenuLevels in the background.
 */
using WinRestBooking.Unified;
using Microsoft.Maui.Controls;
using ZXing.Common;
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using SelsaRio.Pages.PopUps;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using RestaurantApp.Model;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage
{
    /// <summary>
    /// Marks the tapped option selected and moves the flow forward when the current level is
    /// satisfied; at the last level it finishes the menu instead. It calls itself again after
    /// handling a level that offers a single option, so one tap can advance several levels.
    /// </summary>
    private void GoNextStep(MenuPageContentDataTemplate menuProduct)
    {
        menuProduct.IsSelected = true;

        UpdateTotalPriceAndCount();

        // A menu with a single page is always treated as being on its first level, whatever index
        // was left over.
        if (MenuPagesCollection.Count == 1) { SelectedLevelIndex = 0; }

        MenuPageDataTemplate currentPageTemplate = MenuPagesCollection[SelectedLevelIndex];

        if (SelectedLevelIndex < (MenuLevelsCollection.Count - 1))
        {
            // A level without CombinedMaxSize advances on any selection. A level with a limit
            // advances only when the selected quantities add up exactly to it: with a limit of 3,
            // quantities 1 and 2 advance, while 1 and 1 stay.
            if (!currentPageTemplate.CombinedMaxSize.HasValue || currentPageTemplate.CombinedMaxSize == currentPageTemplate.PageContentsCollection.Where(query => query.IsSelected).Sum(query => query.Quantity))
            {
                // The first selected entry is handed to the recursive calls below, which re-run
                // these checks against the level index after it has been advanced.
                var previousMenuProduct = currentPageTemplate.PageContentsCollection.Where(query => query.IsSelected).FirstOrDefault();

                if (previousMenuProduct != null)
                {
                    MenuLevelsCollection[SelectedLevelIndex].IsSelected = false;
                    SelectedLevelIndex = SelectedLevelIndex + 1;

                    // A next level with exactly one option is not offered as a choice; it is
                    // resolved right away.
                    if (MenuPagesCollection[SelectedLevelIndex].PageContentsCollection.Count == 1)
                    {
                        // While the store is closed or requests are disabled, nothing is added to
                        // the cart and the flow just moves on.
                        if (OrdersMapPage.StoreClosed || ApplicationManager.Application_Disable_Request)
                        {
                            UpdateTotalPriceAndCount();
                            GoNextStep(previousMenuProduct);
                        }
                        else
                        {
                            SectionProductObject sectionProductObject = MenuPagesCollection[SelectedLevelIndex].PageContentsCollection[0].Product;

                            // The lone option is added once to the current cart; of the out
                            // values, only the error message is used.
                            var addedLine = ApplicationManager.Instance.CurrentCart.Add(sectionProductObject,
                                                            1,
                                                            out _,
                                                            out string errorMessage,
                                                            out _,
                                                            out _,
                                                            out _);

                            // A single option the cart refused is not stepped over: its error is
                            // shown and the earlier level stays current.
                            if (addedLine is null)
                            {
                                SelectedLevelIndex = SelectedLevelIndex - 1;
                                MenuLevelsCollection[SelectedLevelIndex].IsSelected = true;
                                this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, errorMessage, AppResources.General_Ok));
                                return;
                            }

                            // Totals are refreshed after the cart change, before the recursive
                            // step runs.
                            UpdateTotalPriceAndCount();
                            GoNextStep(previousMenuProduct);
                        }
                    }

                    // Runs again after each nested call returns, so it applies whatever level
                    // SelectedLevelIndex holds by then, including one stepped back after a cart
                    // error.
                    ApplyCurrentMenuLevel();
                }
            }

        }

        // Quando termina o processo de seleção
        else
        {
            // At the last level, a subscribed MenuCompleted handler receives the choices and the
            // page is left; without a handler, the ingredient path runs.
            if (MenuCompleted != null)
            {
                List<SectionProductObject> selectedItems = new List<SectionProductObject>();

                // The first page is skipped when it holds at most one product entry: one product
                // gives Skip(1), three give Skip(0). A missing first page compares null with 1,
                // which is false, so nothing is skipped. Only pages whose CombinedMaxSize is null
                // or 0 add their SelectedItems, and a null SelectedItems counts as empty.
                foreach (var query in MenuPagesCollection.Skip(MenuPagesCollection.FirstOrDefault()?.PageContentsCollection.Count(query => query.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) <= 1 ? 1 : 0).Where(query => query.CombinedMaxSize.GetValueOrDefault() == 0))
                {
                    var items = query.SelectedItems ?? Enumerable.Empty<SectionProductObject>();
                    if (items.Count() > 0)
                    {
                        selectedItems.AddRange(items);
                    }
                }

                MenuCompleted(this, selectedItems.AsEnumerable());
                Utils.NavigateToPage("..");
            }
            else
            {
                // The ingredients for the product and cart item are kept in
                // ChosenProductIngredients for the personalization overlay.
                List<MenuIngredientDataTemplate> availableIngredients = MenuIngredientDataTemplate.GetIngredients(ProductObject, CartItem);

                ChosenProductIngredients = availableIngredients;

                // The flag set below means a later pass through this branch skips the overlay and
                // finishes.
                if (availableIngredients.Count > 0 && !IngredientCustomizationAsked)
                {
                    Ingredient_Customization_Overlay.IsVisible = true;
                    Label_ProductName.Text = ProductObject.product.ProductExternalName;

                    IngredientCustomizationAsked = true;
                }
                else
                {
                    if (MenuCompleted != null)
                    {
                        List<SectionProductObject> selectedItems = new List<SectionProductObject>();

                        var pages = MenuPagesCollection.Skip(MenuPagesCollection.FirstOrDefault()?.PageContentsCollection.Count(query => query.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) <= 1 ? 1 : 0);

                        // Pages without a limit give their SelectedItems; pages with a positive
                        // limit give each selected option repeated by its quantity.
                        if (pages.Any(query => query.CombinedMaxSize.GetValueOrDefault() > 0))
                        {
                            foreach (var query in pages)
                            {
                                switch (query.CombinedMaxSize.GetValueOrDefault())
                                {
                                    // Produtos customizaveis destinados a produtos menu - Atualmente, apenas Ingredientes
                                    case 0:
                                        selectedItems.AddRange(query.SelectedItems);
                                        break;

                                    // Produtos de menu - Escolhas de menu
                                    default:
                                        if (query.CombinedMaxSize.GetValueOrDefault() > 0)
                                        {
                                            foreach (var innerQuery in query.PageContentsCollection.Where(query => query.IsSelected))
                                            {
                                                // An option selected with quantity 0 still counts
                                                // once; quantity 3 adds the product three times.
                                                var innerQtty = innerQuery.Quantity > 0 ? innerQuery.Quantity : 1;
                                                for (var i = 0; i < innerQtty; i++)
                                                {
                                                    selectedItems.Add(innerQuery.Product);
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // When no page has a positive limit, only the SelectedItems of
                            // unlimited pages are gathered.
                            var items = pages.Where(query => query.CombinedMaxSize.GetValueOrDefault() == 0).SelectMany(query => query.SelectedItems ?? Enumerable.Empty<SectionProductObject>());
                            if (items.Count() > 0)
                            {
                                selectedItems.AddRange(items);
                            }
                        }

                    }

                    // Atualiza Carrinho de compras
                    Utils.GetCartItemChilds(CartItem);
                    // When CartItem is set, it is removed from the current cart before FinishMenus
                    // runs.
                    if (CartItem != null) { ApplicationManager.Instance.CurrentCart.Remove(CartItem, true, false); }
                    FinishMenus();
                }
            }
        }
    }

    /// <summary>
    /// Interação com popup para perguntar se o cliente quer, de facto, abandonar o carrinho, ou começar um novo
    /// E.g. se existir um produto no carrinho de compras, e o cliente quiser acabar a encomenda, levantar-se-á um popup
    /// para perguntar se quer realmente, acabar a encomenda e desistir do carrinho atual
    /// </summary>
    /// <returns></returns>
    private async Task<bool> AbandonCartQuestion()
    {                 
            // An empty cart needs no confirmation, so the caller may go ahead.
            if (ApplicationManager.Instance.CurrentCart.Count < 1) { return true; }

            ChoicePopUp choicePopUp = new ChoicePopUp("", AppResources.OrderMainPage_Cancel);
            object result = await this.ShowPopupAsync(choicePopUp);
            // Only an explicit true answer clears the cart. A false answer, or a popup closed
            // without a bool result, leaves the cart as it is and returns false.
            if (result is bool response)
            {
                if (response)
                {
                    ApplicationManager.Instance.CurrentCart.Clean();
                    return true;
                }
            }             

        return false;
    }

    /// <summary>
    /// Shows the spinner and disables the page's buttons while work is pending;
    /// TurnOffLoadingOverlay reverses both.
    /// </summary>
    private void EnableLoadingOverlay ()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;

        DisableControls();
    }

    private void TurnOffLoadingOverlay ()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;

        EnableControls();
    }

    /// <summary>
    /// Covers the same controls that EnableControls turns back on, including the bottom menu
    /// buttons and the back arrow; a control added to one method belongs in the other too.
    /// </summary>
    private void DisableControls()
    {
        Dont_Customize_Button.IsEnabled = false;
        Nutricional_Info_Button.IsEnabled = false;
        CancelIngredientPersonalization_Button.IsEnabled = false;
        FinishIngredientPersonalization_Button.IsEnabled = false;
        Summary_Icon_Button.IsEnabled = false;

        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
        Back_Arrow.IsEnabled = false;
    }

    private void EnableControls()
    {
        Dont_Customize_Button.IsEnabled = true;
        Nutricional_Info_Button.IsEnabled = true;
        CancelIngredientPersonalization_Button.IsEnabled = true;
        FinishIngredientPersonalization_Button.IsEnabled = true;
        Summary_Icon_Button.IsEnabled = true;

        Back_Arrow.IsEnabled = true;

        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
    }

    #region Events

    /// <summary>
    /// Resets the flow to the first level and fills the header with the cart's total, formatted as
    /// pt-PT currency, and with its count.
    /// </summary>
    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        Loading.IsRunning = true;

        SelectedLevelIndex = 0;

        TotalPriceValueText = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.Total, "pt-PT", false);
        TotalPrice_Label.Text = TotalPriceValueText;
        CartItemsCount = Convert.ToInt32(ApplicationManager.Instance.CurrentCart.Count).ToString();

        // Finalizing is offered only when the cart has a top-level line, one without ParentId;
        // child lines alone do not count.
        FinalizeButtonIsEnabled = ApplicationManager.Instance.CurrentCart.Lines.Where(query => !query.ParentId.HasValue).Any();

        RestaurantAddress = OrderMainPage.ChosenRestaurant.Address;
        RestaurantCity = OrderMainPage.ChosenRestaurant.City;

        // Levels load on a background thread, each time the page is loaded.
        Task.Run(LoadMenuLevels);
    }

    /// <summary>
    /// Refreshes the restaurant's address and city and starts LoadMenuLevels in the background, as
    /// the Loaded handler also does.
    /// </summary>
    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        RestaurantAddress = OrderMainPage.ChosenRestaurant.Address;
        RestaurantCity = OrderMainPage.ChosenRestaurant.City;

        Task.Run(LoadMenuLevels);
    }

    private void BackArrow_Clicked(object sender, EventArgs e)
    {
        // The arrow is disabled against repeated taps. Only the overlay branch re-enables it here;
        // otherwise EnableControls is what turns it back on.
        Back_Arrow.IsEnabled = false;

        if (Ingredient_Personalization_Overlay.IsVisible)
        {
            Ingredient_Personalization_Overlay.IsVisible = false;
            Back_Arrow.IsEnabled = true;
            return;
        }

        IsGoBack = true;

        // Going back a level deselects the current level, selects the previous one and clears
        // every selection on its page, so that level is chosen again. On the first level, the page
        // itself is left.
        if (SelectedLevelIndex > 0)
        {
            MenuLevelsCollection[SelectedLevelIndex].IsSelected = false;
            SelectedLevelIndex--;
            MenuLevelsCollection[SelectedLevelIndex].IsSelected = true;

            var modificables = MenuPagesCollection[SelectedLevelIndex];

            foreach (var query in modificables.PageContentsCollection)
            {
                query.IsSelected = false;
            }

            // The page is assigned back at its index after its entries are cleared;
            // ApplyCurrentMenuLevel then shows it.
            MenuPagesCollection[SelectedLevelIndex] = modificables;
            ApplyCurrentMenuLevel();
        }
        else
        {
            Utils.NavigateToPage("..");
        }
    }

    /// <summary>
    /// When a product from the menu list is chosen by the user
    /// </summary>
    private void MenuProduct_Button_Clicked(object sender, EventArgs e)
    {
        // The option comes from the tapped button's BindingContext; any other sender or context is
        // ignored.
        ImageButton btn = sender as ImageButton;
        if (btn == null) { return; }

        MenuPageContentDataTemplate menuProduct = btn.BindingContext as MenuPageContentDataTemplate;
        if (menuProduct == null) { return; }

        // The option list is disabled while the tap is handled and is re-enabled on both exits
        // below.
        MenuLevelProducts_CollectionView.IsEnabled = false;

        // When this page's product is a menu whose ProductExternalID is missing or 0, the tapped
        // option opens in a new OrderChosenMenuPage, passed as "ChosenProductObject", instead of
        // being chosen here.
        if (ProductObject.IsMenu && ProductObject.product.ProductExternalID.GetValueOrDefault() == 0)
        {
            Dictionary<string, object> menuNavParams = new Dictionary<string, object>()
            {
                { "ChosenProductObject", menuProduct.Product }
            };

            Utils.NavigateToPage("OrderChosenMenuPage", menuNavParams, false, false);
            MenuLevelProducts_CollectionView.IsEnabled = true;
            return;
        }

        // Se é submenu, guardar no SelectedContent para que possa ser emitido depois
        if (menuProduct.Product.IsMenu) { SelectedContent = menuProduct; }

        // GoNextStep runs only when CheckForPendingSubmenu returns false.
        if (!CheckForPendingSubmenu()) { GoNextStep(menuProduct); }

        MenuLevelProducts_CollectionView.IsEnabled = true;
        // Turning off the overlay also runs EnableControls, which re-enables the back arrow and
        // the other buttons.
        TurnOffLoadingOverlay();
    }

    private void Summary_Icon_Button_Clicked(object sender, EventArgs e)
    {
        // Disabled first so that a second tap cannot navigate twice.
        Summary_Icon_Button.IsEnabled = false;
        Utils.NavigateToPage("OrderSummaryPage");
    }

    private void Personalize_Product_Button_Clicked(object sender, EventArgs e)
    {
        // The overlay lists the ingredients GoNextStep stored in ChosenProductIngredients.
        IngredientPersonalization_Collection.ItemsSource = ChosenProductIngredients;
        Ingredient_Personalization_Overlay.IsVisible = true;
    }

    private async void Nutricional_Info_Button_Clicked(object sender, EventArgs e)
    {
        // The list is rebuilt from the product's nutritional values on each tap; a null or empty
        // result shows the no-info alert instead.
        ProductNutricionalInfo = await NutricionalInfoDataTemplate.GetNutricionalInfoList(ProductObject.NutritionalValues);

        if (ProductNutricionalInfo != null && ProductNutricionalInfo.Count > 0)
        {
            var popUp = new NutricionalInfoPopUp(ProductNutricionalInfo);

            await this.ShowPopupAsync(popUp);
        }
        else
        {
            var popUp = new AlertPopUp(AppResources.NutricionalInfo_PopUp_Title, AppResources.NutricionalInfo_PopUp_NoInfo, AppResources.General_Ok);

            await this.ShowPopupAsync(popUp);
        }
    }

    private void Dont_Customize_Button_Clicked(object sender, EventArgs e)
    {
        Dont_Customize_Button.IsEnabled = false;

        // Finishes without writing any overlay choices to the level.
        FinishMenus();
    }

    private void FinishIngredientPersonalization_Button_Clicked(object sender, EventArgs e)
    {
        FinishIngredientPersonalization_Button.IsEnabled = false;

        // The first level with IsSelected set receives the ingredients marked selected in the
        // overlay. Such a level must exist, since its Ingredients is written at once.
        MenuLevelDataTemplate modificables = MenuLevelsCollection.Where(query => query.IsSelected).FirstOrDefault();
        modificables.Ingredients = ChosenProductIngredients.Where(query => query.IsSelected).Select(query => query.Ingredient).ToList();

        UpdateTotalPriceAndCount();

        // Levels and pages share indexes, so the level's index also picks its page.
        int modificableIndex = MenuLevelsCollection.IndexOf(modificables);
        foreach (var pageDataTemplate in MenuPagesCollection[modificableIndex].PageContentsCollection)
        {
            if (pageDataTemplate.Ingredient != null)
            {
                // Each ingredient entry on that page takes the quantity of the chosen ingredient
                // with the same ProductIngredientID, or 0 when there is none. If ID 7 is chosen
                // with quantity 2, the entry for 7 becomes 2; an unchosen ID 9 becomes 0.
                if (modificables.Ingredients.Any(query => query.ProductIngredientID == pageDataTemplate.Ingredient.ProductIngredientID))
                {
                    pageDataTemplate.Ingredient.Quantity = modificables.Ingredients.FirstOrDefault(query => query.ProductIngredientID == pageDataTemplate.Ingredient.ProductIngredientID)?.Quantity ?? 0;
                    pageDataTemplate.Quantity = modificables.Ingredients.FirstOrDefault(query => query.ProductIngredientID == pageDataTemplate.Ingredient.ProductIngredientID)?.Quantity ?? 0;
                }
                else
                {
                    pageDataTemplate.Ingredient.Quantity = 0;
                    pageDataTemplate.Quantity = 0;
                }

                // Notifying lets the bound views show the new quantities.
                pageDataTemplate.NotifyPropertiesChanged();
            }
        }

        FinishMenus();
    }

    private void CancelIngredientPersonalization_Button_Clicked(object sender, EventArgs e)
    {
        CancelIngredientPersonalization_Button.IsEnabled = false;

        // Cancel finishes without copying the overlay's choices onto the level.
        FinishMenus();
    }

    private void IncreaseIngredientQuantity_Button_Clicked(object sender, EventArgs e)
    {
        ImageButton btn = sender as ImageButton;
        if (btn == null) { return; }
        // The button stays disabled during the update and is re-enabled only when its
        // BindingContext is one of the two handled types.
        btn.IsEnabled = false;

        MenuIngredientDataTemplate ingredientTemplate = btn.BindingContext as MenuIngredientDataTemplate;
        if (ingredientTemplate != null)
        {
            // An overlay ingredient only changes its own quantity.
            ingredientTemplate.Quantity++;
            btn.IsEnabled = true;
        }
        else
        {
            MenuPageContentDataTemplate pageDataTemplate = btn.BindingContext as MenuPageContentDataTemplate;
            if (pageDataTemplate != null)
            {
                var modificables = MenuLevelsCollection.Where(query => query.IsSelected).FirstOrDefault();
                // Removing before adding keeps a single record per ProductIngredientID on the
                // selected level, however often the entry is increased.
                modificables.Ingredients.RemoveAll(query => query.ProductIngredientID == pageDataTemplate.Ingredient.ProductIngredientID);
                modificables.Ingredients.Add(pageDataTemplate.Ingredient);
                pageDataTemplate.Quantity++;
                btn.IsEnabled = true;
            }
        }
    }

    private void DecreaseIngredientQuantity_Button_Clicked(object sender, EventArgs e)
    {
        ImageButton btn = sender as ImageButton;
        if (btn == null) { return; }
        // Disabled while the quantity changes, as in Increase.
        btn.IsEnabled = false;

        MenuIngredientDataTemplate ingredientTemplate = btn.BindingContext as MenuIngredientDataTemplate;
        if (ingredientTemplate == null)
        {
            // A page-content entry lowers its own quantity (never below 0), which it mirrors onto
            // its ingredient, the one Increase recorded on the selected level.
            if (btn.BindingContext is MenuPageContentDataTemplate pageDataTemplate)
            {
                pageDataTemplate.Quantity--;
                btn.IsEnabled = true;
            }
            return;
        }

        // The quantity never goes below 0.
        if (ingredientTemplate.Quantity > 0) { ingredientTemplate.Quantity--; }
        btn.IsEnabled = true;
    }
    #endregion

}
