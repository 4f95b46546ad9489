/*
 * Builds the product list shown for the selected menu level, falling back to the first level with
 * visible products when the selected one has none. The nested CombinedMenuLevel pairs a menu level
 * with a count. ApplyCurrentMenuLevel reads SelectedLevelIndex, MenuPagesCollection and
 * MenuLevelsCollection, rebinds the products layout, updates the title and then hides the loading
 * overlay through the dispatcher.
 */
using System.Runtime.CompilerServices;
using SelsaRio.Classes;
using RestaurantApp;
using RestaurantApp.Model;
using SectionProductIngredient = RestaurantApp.Model.SectionProductIngredient;
using SectionProductObject = RestaurantApp.Model.SectionProductObject;
using MenuLevel = RestaurantApp.Model.MenuLevel;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{
    public class CombinedMenuLevel
	{
        public MenuLevel MenuLevel { get; set; }
    
        public int Count { get; set; }

        public CombinedMenuLevel(MenuLevel menuLevel, int count)
        {
            MenuLevel = menuLevel;
            Count = count;
        }

        /// <summary>
        /// Count defaults to 1 when only a level is given.
        /// </summary>
        public CombinedMenuLevel(MenuLevel menuLevel) : this(menuLevel, 1) { }
    }

    private async void ApplyCurrentMenuLevel()
    {
        await Task.Yield(); // always executes after this method finishes with return
        
        
        CurrentProductsMenuList = new(MenuPagesCollection[SelectedLevelIndex].PageContentsCollection.Where(query => query.ProductVisibility).ToList());
        BindableLayout.SetItemsSource(MenuLevelProducts_CollectionView, CurrentProductsMenuList);
        // The search runs only when the selected level has no visible entries; if no level has
        // one, the index stays unchanged and the empty list remains bound.
        if (CurrentProductsMenuList?.Any() == false)
        {
            for (int levelIndex = 0; levelIndex < MenuPagesCollection.Count; levelIndex++)
            {
                // The fallback picks the first level holding a visible product entry, the ones the
                // list built for it keeps.
                if (MenuPagesCollection[levelIndex]?.PageContentsCollection?.Any(q => q.ProductVisibility) == true)
                {

                    SelectedLevelIndex = levelIndex;
                    CurrentProductsMenuList = new(MenuPagesCollection[levelIndex].PageContentsCollection.Where(query => query.ProductVisibility).ToList());
                    BindableLayout.SetItemsSource(MenuLevelProducts_CollectionView, CurrentProductsMenuList);
                    break;
                }
            }
        }
        // The same index is used here, so MenuLevelsCollection must line up with
        // MenuPagesCollection by position.
        MenuLevelsCollection[SelectedLevelIndex].IsSelected = true;
        MenuLevelTitle = MenuPagesCollection[SelectedLevelIndex].MenuLevelTitle;
        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }
}
