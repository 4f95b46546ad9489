using SelsaRio.Classes;
using SelsaRio.Controls;
using SelsaRio.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using RestaurantApp;
using RestaurantApp.Model;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Builds the cart lines for the combo being finished, replacing the line under edit, then
    /// applies each level's ingredients and returns to the main order screen. Pages and levels are
    /// paired by index, so only the first min(pages, levels) pages are processed.
    /// </summary>
    void FinishMenus()
    {
        // Se não puder fazer pedidos, volta para a página principal
        if (OrdersMapPage.StoreClosed == true || ApplicationManager.Application_Disable_Request == true)
        {
            // When ordering is unavailable the cart is left untouched, including the line being
            // edited, and the user is sent straight back.
            var mainPageParameters = new Dictionary<string, object>
            {
                { "ChosenRestaurant", OrderMainPage.ChosenRestaurant }
            };
            Utils.NavigateToPage("..", mainPageParameters);
            return;
        }

        if (MenuCompleted is not null)
        {
            List<SectionProductObject> products = new List<SectionProductObject>();
            // The first page is skipped when it holds at most one product, because that page is
            // just the fixed main product. With no pages the comparison is against null, which is
            // false, so nothing is skipped.
            IEnumerable<MenuPageDataTemplate> pages = (MenuPagesCollection.Skip(MenuPagesCollection.FirstOrDefault()?.PageContentsCollection.Count(query => query.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) <= 1 ? 1 : 0));
            if (pages?.Where(query => query.CombinedMaxSize > 0).Any() == true)
            {
                foreach (MenuPageDataTemplate item in pages)
                {
                    if (item.CombinedMaxSize.GetValueOrDefault() == 0)
                    {
                        products.AddRange(item.SelectedItems);
                    }
                    else if (item.CombinedMaxSize > 0)
                    {
                        foreach (var productItem in item.PageContentsCollection.Where(query => query.IsSelected))
                        {
                            // A quantity of zero or less counts as one, so every selected item
                            // appears at least once. For example, quantity 3 adds the same product
                            // three times.
                            int quantity = productItem.Quantity > 0 ? productItem.Quantity : 1;
                            for (int index = 0; index < quantity; index++)
                            {
                                products.Add(productItem.Product);
                            }
                        }
                    }
                }
            }
            else
            {
                products.AddRange(pages.Where(query => query.CombinedMaxSize.GetValueOrDefault() == 0)?.SelectMany(query => query.SelectedItems ?? Enumerable.Empty<SectionProductObject>()) ?? Enumerable.Empty<SectionProductObject>());
            }
        }

        // This runs before the removal below, while the edited line is still in the cart.
        Utils.GetCartItemChilds(CartItem);
        // Remove o item atual da compra
        if (CartItem is not null)
        {
            ApplicationManager.Instance.CurrentCart.Remove(CartItem, true);
        }

        // Adiciona os itens todos
        int MenuAddedLine = -1;
        int MenuLine = -1;
        // The loop stops at the shorter of the two collections, so extra pages without a matching
        // level are ignored.
        for (int index = 0; index < MenuPagesCollection.Count && index < MenuLevelsCollection.Count; index++)
        {
            MenuPageDataTemplate MenuPage = MenuPagesCollection[index];

            var selectedProductsToAdd = MenuPage.PageContentsCollection.Where(query => query.IsSelected);

            // Caso o nível desta página já tenha sido adicionado na linha do menu, ignora a página
            if (MenuAddedLine >= 0)
            {
                int iLevel = MenuPage.Menu.Level;
                // Once a menu parent line is known, a page whose level already has a child under
                // that parent is skipped, so the same level is never added twice.
                if (ApplicationManager.Instance.CurrentCart.Lines.Where(query => query.ParentId == MenuAddedLine && query.MenuLevel == iLevel)?.Count() > 0)
                {
                    continue;
                }
            }

            // Se existe mais de um produto selecionado, ou o produto selecionado possui tamanho combinado, adiciona os produtos diretamente, sem criar a linha do menu
            if (selectedProductsToAdd.Count() > 1 || selectedProductsToAdd.FirstOrDefault()?.CombinedMaxSize != null)
            {
                // In the multi-selection path on the first page, the combo product itself must be
                // in the cart before its chosen items.
                if (index == 0)
                {
                    // Primeiro item do combo
                    // Adiciona o item do menu
                    ApplicationManager.Instance.CurrentCart.Add(ProductObject, 1, out _, out _, out _, out _, out _);
                }

                // Caso ingredientes acompanhem itens adicionais, grava a lista para ser adicionada quando chegar nos itens adicionais
                CartItem? choosenAdditional = null;
                // Extras for each selected product come from DictionarySelectedSubItems, keyed by
                // ProductID.
                IEnumerable<SectionProductObject> additionalValues = null;
                foreach (var selectedProduct in selectedProductsToAdd)
                {
                    int quantity = selectedProduct.Quantity > 0 ? selectedProduct.Quantity : 1;
                    if (MenuPage.DictionarySelectedSubItems is not null)
                        MenuPage.DictionarySelectedSubItems.TryGetValue(selectedProduct.Product.product.ProductID, out additionalValues);
                    else
                        additionalValues = null;

                    // Each unit is a separate line with quantity 1, so that each one can carry its
                    // own extra.
                    for (int index2 = 0; index2 < quantity; index2++)
                    {
                        choosenAdditional = ApplicationManager.Instance.CurrentCart.Add(selectedProduct.Product, 1, out _, out _, out _, out _, out _);

                        // Primeiro ingrediente selecionado onde a lista de itens adicionais tem o primeiro item igual ao ingrediente (nesse caso, serão os ingredientes adicionais do item correspondente) > adiciona os itens na lista
                        // A unit the cart refused takes no extra.
                        if (choosenAdditional is not null && additionalValues is not null && additionalValues.Any() == true)
                        {
                            // When the head of the extras list is the product just added, it is
                            // dropped so it isn't added twice. After that, exactly one extra is
                            // used for each unit added, while the list has one left.
                            if (choosenAdditional.ProductId == additionalValues.FirstOrDefault()?.product.ProductID)
                            {
                                additionalValues = additionalValues.Skip(1).ToList();
                            }
                            if (additionalValues.Any())
                            {
                                ApplicationManager.Instance.CurrentCart.Add(additionalValues.FirstOrDefault(), 1, out _, out _, out _, out _, out _);
                                additionalValues = additionalValues.Skip(1).ToList();
                            }
                        }
                    }
                }

                // Não muda a linha do menu, para que o próximo produto selecionado do menu caso não seja o primeiro que executa a adição, que seja adicionado diretamente sem a criação da linha do menu
                continue;
            }

            {
                // Essas linhas poderiam ser alteradas, para que a primeira página sempre abrisse sem seleção, e caso o item fosse adicionado corretamente, adicione o item principal. Porém o código ficaria mais bagunçado
                var selectedProduct = selectedProductsToAdd.FirstOrDefault();

                CartItem? choosenLine = null;
                {
                    // With no selection on this page, the combo product is added in its place.
                    SectionProductObject mainProduct = selectedProduct?.Product ?? ProductObject;
                    // The first page adds the combo product separately only when it offers several
                    // products. When there is a single product, the product itself stands as the
                    // combo and no extra line is created. If that add returns null, the method
                    // stops without navigating.
                    if (index == 0)
                    {
                        // Primeiro item do combo

                        if (MenuPage.PageContentsCollection.Count(query => query.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) <= 1)
                        {
                            // Caso só exista um item selecionável na primeira página, não existe validação de quantidade, e faz a adição normal sem vincular os filhos
                            mainProduct = ProductObject;
                        }
                        else if (ApplicationManager.Instance.CurrentCart.Add(ProductObject, 1, out _, out _, out _, out _, out _) is null)
                        {
                            // Adiciona o item do menu
                            return;
                        }
                    }

                    // A linked cart item id below zero means no parent, so -1 is passed.
                    choosenLine = ApplicationManager.Instance.CurrentCart.Add(mainProduct, 1, out _, out _, out _, out _, out _, parentId: LinkedCartItemId >= 0 ? LinkedCartItemId : -1);
                    // As with the combo product above, a line the cart refused stops the method.
                    if (choosenLine is null)
                        return;
                    if (MenuPage.SelectedSubItems?.Any() == true)
                    {
                        #region Itens adicionais vindo do Mobile
                        // O código poderia ser alterado para mudar a linha do produto que foi adicionado como adicional, mudando o parentId, porém daria problema nos ingredientes, e os adicionais que vieram da plataforma do próprio PDV viriam de maneira diferente dos vindo do aplicativo

                        // Primeiro item adicional a ser adicionado vindo do app. Nesse caso a chance deste item ser um filho do principal é alta, porém a opção de troca pode ser feita, e a partir do item anterior ser um adicional do já adicionado, faça a linha ficar na mesma do adicional que antecede ele
                        if (choosenLine.ProductId == MenuPage.SelectedSubItems.FirstOrDefault()?.product.ProductID)
                        {
                            // A leading extra equal to the product just added is removed so it
                            // isn't duplicated. Note that this permanently shortens the page's
                            // list.
                            MenuPage.SelectedSubItems = MenuPage.SelectedSubItems.Skip(1).ToList();
                        }

                        foreach (var detailProduct in MenuPage.SelectedSubItems)
                        {
                            ApplicationManager.Instance.CurrentCart.Add(detailProduct, 1, out _, out _, out _, out _, out _);
                        }
                        #endregion
                    }

                    // This resolves the menu parent line of the added line, which is -1 when the
                    // added line is itself top-level.
                    MenuAddedLine = GetMenuParentLine(ApplicationManager.Instance.CurrentCart, choosenLine.ParentId);

                    // Caso não, é a linha principal do menu, que salva o index dela
                    if (MenuAddedLine == -1)
                    {
                        // The top-level line id is kept only if some page has no Menu. Otherwise
                        // MenuLine stays -1 and no ingredients are applied through that branch.
                        if (MenuPagesCollection.Where(q => q.Menu == null)?.Count() > 0)
                        {
                            MenuLine = choosenLine.Id;
                        }
                    }
                }
            }
        }

        // Ingredients are applied only after all lines exist, because they are matched against
        // lines already in the cart.
        if (MenuAddedLine >= 0 || MenuLine >= 0)
        {
            IEnumerable<CartItem>? lines = null;
            if (MenuAddedLine >= 0)
            {
                // Caso tenha sido adicionado um item na linha do menu, tenta localizar as linhas dos itens que fazem parte do menu, para adicionar os ingredientes nesses itens
                lines = ApplicationManager.Instance.CurrentCart.Lines.Where(query => (query.ParentId == MenuAddedLine && (query.ProductIngredients?.Count() > 0)
                || (query.Id == MenuAddedLine && query.ProductIngredients?.Count() > 0)
                ));
                if (lines is not null && lines.Count() > 0)
                {
                    foreach (var line in lines)
                    {
                        // Lines are matched to levels by MenuLevel. Lines with no matching level
                        // keep their current ingredients.
                        var choosenMenu = MenuLevelsCollection.Where(q2 => q2.MenuLevel.Level == (line.MenuLevel) && (line.ProductIngredients?.Count() > 0)).FirstOrDefault();
                        if (choosenMenu is not null)
                        {
                            // Ingredientes estão selecionados
                            SetLineIngredient(line, choosenMenu.Ingredients);
                        }
                    }
                }
            }
            else if (MenuLine >= 0)
            {
                // No caso de existir os itens adicionais, faz a adição dos ingredientes nas linhas dos produtos que foram adicionados atráves do menu, a linha deles é o ParentId da principal
                lines = ApplicationManager.Instance.CurrentCart.Lines.Where(query => query.Id == MenuLine && query.ProductIngredients?.Count() > 0);
                if (lines is not null && lines.Count() > 0)
                {
                    foreach (var line in lines)
                    {
                        // There is no level filter here, so the first entry in
                        // MenuLevelsCollection supplies the ingredients for the menu line.
                        var choosenMenu = MenuLevelsCollection.Where(q2 => (line.ProductIngredients?.Count() > 0)).FirstOrDefault();
                        if (choosenMenu is not null)
                        {
                            // Ingredientes estão selecionados
                            SetLineIngredient(line, choosenMenu.Ingredients);
                        }
                    }
                }
            }
        }

        // This marks the product as added before navigation, so the page is treated as completed.
        ProductAdded = true;
        var pageParameters = new Dictionary<string, object>
        {
            { "ChosenRestaurant", OrderMainPage.ChosenRestaurant }
        };

        Utils.NavigateToPage("..", pageParameters);
    }
}
