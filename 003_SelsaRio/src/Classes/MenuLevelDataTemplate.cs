/*
 * Builds the menu-level entries shown for one product. GetMenuLevels reads the product's menu at
 * its store, keeps the first level and drops later single-product levels that offer nothing to
 * choose. Each kept level is wrapped in a template through the constructor. A product with no menu
 * levels gets one template with no level that holds the product itself.
 */
using RestaurantApp.Model;

namespace SelsaRio.Classes
{
    internal class MenuLevelDataTemplate
    {
        /// <summary>
        /// Set only on the fallback template, where there is no MenuLevel to read.
        /// </summary>
        private SectionProductObject _selectedProduct;

        public List<SectionProductIngredient> Ingredients { get; set; }

        public bool NotMenuLevel { get; set; }

        public MenuLevel MenuLevel { get; private set; }

        public bool IsSelected { get; set; }

        public bool Visibility {  get; set; }

        
           
        public static List<MenuLevelDataTemplate> GetMenuLevels(SectionProductObject productObject)
        {
            
             // A null product yields null, not an empty list.
             if (productObject == null) return null;
             List<MenuLevelDataTemplate> menuLevelList = null;
             try
            {
            

            var menuQuery = productObject.GetMenu(productObject.Store.store.StoreID, false);
            if (menuQuery != null && menuQuery.Any())
            {
                menuLevelList = menuQuery.Where((query, index) =>
                {
                    // Level 0 is kept whatever it holds; only later levels are filtered.
                    if (index != 0)
                    {

                        if (query.Products?.Count == 1)
                        {
                            if (query.Products?.Count == 1)
                            {
                                if (!query.Products.First().IsMenu)
                                {
                                    // A later level with exactly one non-menu product stays only
                                    // if that product has ingredients. If GetIngredients returns
                                    // null, the comparison is false and the level is dropped.
                                    // Levels with zero, several or null products stay.
                                    return query.Products.First().GetIngredients()?.Count() > 0;
                                }

                                return true;
                            }

                            return false;
                        }
                    }

                    return true;
                }).Select((query, index) =>
                {
                    return new MenuLevelDataTemplate(query);
                }).ToList();

                    var productUpgrades = productObject.GetProductUpgradeList();
                    // True when the upgrade list is non-null and no upgrade points to a different
                    // product ID, including when the list is empty. The value becomes NotMenuLevel
                    // on every template.
                    bool HideFirst = productUpgrades != null && !productUpgrades.Any(y => y.ProductUpgradeID != productObject.product.ProductID);

                    menuLevelList = menuQuery.Where((query, index) =>
                    {
                        if (index != 0)
                        {

                            if (query.Products?.Count == 1)
                            {
                                if (query.Products?.Count == 1)
                                {
                                    if (!query.Products.First().IsMenu)
                                    {
                                        return query.Products.First().GetIngredients()?.Count() > 0;
                                    }

                                    return true;
                                }

                                return false;
                            }
                        }

                        return true;
                    }).Select((query, index) =>
                    {
                        return new MenuLevelDataTemplate(query, HideFirst);
                    }).ToList();
            }
            else
            {
                // A single template with a null MenuLevel.
                menuLevelList = Enumerable.Range(0, 1).Select(_ => new MenuLevelDataTemplate(null)
                {
                    _selectedProduct = productObject
                }).ToList();
            }

            }
            catch (Exception)
            {

            }

            // If any call above throws, the value assigned so far is returned, which may be null.
            return menuLevelList;
        }
        
        
        /// <summary>
        /// Visibility starts true and Ingredients starts empty; IsSelected keeps its default of
        /// false.
        /// </summary>
        public MenuLevelDataTemplate(MenuLevel menuLevel, bool notMenuLevel = false)
        {
            MenuLevel = menuLevel;
            NotMenuLevel = notMenuLevel;
            Visibility = true;
            Ingredients = new List<SectionProductIngredient>();
        }
    }
}
