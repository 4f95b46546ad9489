/*
 * Models one menu page as a bindable object. It holds an observable list of content items
 * (products, ingredients, upgrades, suggestions), each with a ContentTypeState, and works out from
 * those states whether the modify-ingredients button, the modify-upgrade button or the menu-level
 * title should show. The constructor gets the items from
 * MenuPageContentDataTemplate.GetPageContent and sets their first states. ShowUpgrades,
 * UpgradesProcessed and the UpgradeExecuted setter then move items between OnHold, Processed and
 * Unknown. MakeSimpleMenu, MakeMultipleMenu and AddIngredientsLive rebuild the list after a
 * product choice, and changes reach the UI through NotifyPropertyChanged and each item's
 * NotifyPropertiesChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using Microsoft.Maui.Graphics;
using RestaurantApp;
using RestaurantApp.Model;

namespace SelsaRio.Classes
{
    class MenuPageDataTemplate : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Static, so one value is shared by every page instance.
        /// </summary>
        public static int MenuHeaderCollectionItemWidth { get; set; }
        public MenuLevel Menu { get; }
        public Size ParentSize { get; }
        public double AvailableWidth { get; }

        /// <summary>
        /// Set only in the constructor. It is ORed into the final fallback of
        /// ModifyIngredientsVisibility, so it can show the button even when the selected product
        /// has no ToAddInModify ingredients.
        /// </summary>
        bool ForceModifyIngredientsVisibility { get; set; } = false;
        /// <summary>
        /// Read only in the constructor, where it blocks the forced ingredients button when it is
        /// true.
        /// </summary>
        public bool ForceModifyUpgrade { get; set; } = false;

        public bool UpgradeExecuted
        {
            // Setting true marks upgrades Processed and every other typed item Unknown, the same
            // mapping as UpgradesProcessed. Unlike that method, items are not asked to raise their
            // own change events. The page notification is raised even when false is assigned.
            set
            {
                if (value)
                {
                    foreach (var item in PageContentsCollection)
                    {
                        // Items whose ContentType is the enum's default value keep their current
                        // state.
                        if (item.ContentType == default)
                            continue;

                        switch (item.ContentType)
                        {
                            case MenuPageContentDataTemplate.ContentTypes.Upgrade:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                                break;
                            case MenuPageContentDataTemplate.ContentTypes.Ingredient:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                            case MenuPageContentDataTemplate.ContentTypes.Product:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                            default:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                        }
                    }
                }

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Title of the first Upgrade item, or null when the page has no upgrade.
        /// </summary>
        public string? HighlightTitle => PageContentsCollection.FirstOrDefault(query => query.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade)?.HighlightTitle;
        /// <summary>
        /// Falls back from NameSubTitle to Name when the subtitle is null or empty, and is null
        /// when Menu is null.
        /// </summary>
        public string? MenuLevelTitle => !string.IsNullOrEmpty(Menu?.NameSubTitle) ? Menu?.NameSubTitle : Menu?.Name;
        /// <summary>
        /// The null-forgiving operator assumes every selected item carries a Product.
        /// </summary>
        public IEnumerable<SectionProductObject> SelectedItems => PageContentsCollection.Where(query => query.IsSelected).Select(query => query.Product!);
        public IEnumerable<SectionProductObject> SelectedSubItems { get; set; }
        public bool HaveSelectedItems => PageContentsCollection.Any(query => query.IsSelected);
        public Dictionary<long, IEnumerable<SectionProductObject>> DictionarySelectedSubItems { get; set; }
        public int? CombinedMaxSize { get; set; }
        public ObservableCollection<MenuPageContentDataTemplate> PageContentsCollection { get; private set; }
        public Visibility Visibility { get; private set; } = Visibility.Visible;
        public bool ModifyIngredientsVisibility {
            get 
            {
                if (PageContentsCollection == null)
                    return false;

                var checkUpgrades = true;

                // When upgrades and products are both present and no item is OnHold, the upgrade
                // branch below is skipped and only the selected product decides the result.
                if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade) == true
                 && PageContentsCollection?.Any(q => q.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) == true
                 && PageContentsCollection?.Any(q => q.ContentTypeState == MenuPageContentDataTemplate.ContentTypeStates.OnHold) != true)
                    checkUpgrades = false;

                // Inside this branch the result is always returned. No ingredients gives false. No
                // Processed ingredient of a type other than ToAddInModify gives true. Otherwise
                // such an ingredient exists, so the check after it also matches and gives false.
                // Example: upgrades with OnHold ingredients and no products reach here and return
                // true.
                if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade) == true
                 && checkUpgrades == true)
                {
                    if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Ingredient) != true)
                        return false;

                    if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Ingredient && x.ContentTypeState == MenuPageContentDataTemplate.ContentTypeStates.Processed && x.Ingredient.IngredientType != SectionProductIngredient.TypeEnum.ToAddInModify) != true)
                        return true;

                    if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Ingredient && x.ContentTypeState == MenuPageContentDataTemplate.ContentTypeStates.Processed) == true)
                        return false;
                }

                // Fallback: true when the first selected product has ToAddInModify ingredients, or
                // when the constructor forced the button on.
                var selectedItem = PageContentsCollection.FirstOrDefault(query => query.IsSelected);

                return selectedItem?.Product?.HasIngredients([(long)SectionProductIngredient.TypeEnum.ToAddInModify]) == true || ForceModifyIngredientsVisibility;
            }
        }
        public bool ModifyUpgradeVisibility 
        {
            get
            {
                // True only when at least one Upgrade item is OnHold, which ShowUpgrades and the
                // constructor can produce.
                if (PageContentsCollection == null)
                    return false;

                if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade) != true)
                    return false;

                if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade && x.ContentTypeState == MenuPageContentDataTemplate.ContentTypeStates.OnHold) != true)
                    return false;

                return true;
            }
        }
        public bool MenulevelTitleVisibility {
            get
            {
                if (PageContentsCollection == null)
                    return false;

                // The title gives way to either modify button, so it shows only when both are
                // hidden.
                if (ModifyIngredientsVisibility || ModifyUpgradeVisibility)
                    return false;

                return true;
            }
        }

        public string ModifyIngredientsButtonText => "MODIF INGS";

        /// <summary>
        /// Raises change events for just these two properties. Bindings on other derived
        /// properties, such as MenulevelTitleVisibility or HighlightTitle, are not refreshed by
        /// this call.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MenuPageDataTemplate.ModifyIngredientsVisibility)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MenuPageDataTemplate.ModifyUpgradeVisibility)));
        }
        /// <summary>
        /// Passed to GetPageContent in the constructor so that a selection change on any item
        /// re-evaluates the two modify-button properties.
        /// </summary>
        public void ProductSelectedChangedEvent(object? sender, bool e) => NotifyPropertyChanged();

        /// <summary>
        /// Removes one matching item per call and then calls itself again. The break after Remove
        /// is needed because changing the collection while the foreach is still enumerating it
        /// would throw. The recursion stops at the first call that finds no match, and that call
        /// alone raises the notification. Example: three Ingredient items take four calls and
        /// produce one notification. A null collection goes straight to the notification.
        /// </summary>
        public void RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes contentType, bool notifyChanges = false)
        {
            if (PageContentsCollection?.Any(x => x.ContentType == contentType) != true)
            {
                NotifyPropertyChanged();
                return;
            }
            
            foreach (var item in PageContentsCollection)
            {
                if(item.ContentType == contentType)
                {
                    PageContentsCollection.Remove(item);
                    break;
                }
            }

            RemoveUpgradeContent(contentType, notifyChanges);
        }

        public void ShowUpgrades()
        {
            // Without any upgrade the states stay as they are.
            if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade) != true)
                return;

            // Puts upgrades OnHold and every other typed item Processed. After this
            // ModifyUpgradeVisibility becomes true. Only the items are notified here, not the page
            // itself.
            foreach (var item in PageContentsCollection)
            {
                if (item.ContentType == default)
                    continue;

                switch (item.ContentType)
                {
                    case MenuPageContentDataTemplate.ContentTypes.Upgrade:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.OnHold;
                        break;
                    case MenuPageContentDataTemplate.ContentTypes.Ingredient:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                        break;
                    case MenuPageContentDataTemplate.ContentTypes.Product:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                        break;
                    default:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                        break;
                }
                item.NotifyPropertiesChanged();
            }
        }
        public void UpgradesProcessed()
        {
            // Reverses ShowUpgrades: upgrades become Processed and the rest Unknown. Here the page
            // also notifies, so both modify buttons are re-evaluated.
            if (PageContentsCollection?.Any(x => x.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade) != true)
                return;

            foreach (var item in PageContentsCollection)
            {
                if (item.ContentType == default)
                    continue;

                switch (item.ContentType)
                {
                    case MenuPageContentDataTemplate.ContentTypes.Upgrade:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                        break;
                    case MenuPageContentDataTemplate.ContentTypes.Ingredient:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                        break;
                    case MenuPageContentDataTemplate.ContentTypes.Product:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                        break;
                    default:
                        item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                        break;
                }
                item.NotifyPropertiesChanged();
            }

            NotifyPropertyChanged();
        }

        /// <summary>
        /// Returns true when nothing was changed: the list is empty, or the first selected item's
        /// product has no ingredients. Otherwise it returns false after rebuilding the page.
        /// </summary>
        public bool MakeSimpleMenu(double parentWidth)
        {
            if (PageContentsCollection?.Any() != true)
                return true;

            var selectedItem = PageContentsCollection.Where(x => x.IsSelected).FirstOrDefault();
            // Taken before the removals below, while the selected item is still in the list.
            var toAdd = selectedItem?.Product?.GetIngredients()?.ToList();

            if (toAdd?.Any() != true)
                return true;

            // Clears all ingredient, upgrade and suggestion entries so that only products remain
            // before the new ingredients are appended.
            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Ingredient);
            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Upgrade);
            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Suggestion);

            foreach (var item in PageContentsCollection)
            {
                if(item.ContentType == MenuPageContentDataTemplate.ContentTypes.Product)
                {
                    item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Processed;
                    item.NotifyPropertiesChanged();
                }
            }

            if (selectedItem != null)
            {
                // At most three ToAdd ingredients are appended, sized to parentWidth. Example: a
                // product with five ToAdd and two ToAddInModify ingredients adds the first three
                // ToAdd ones.
                var toTake = toAdd.Where(query => query.IngredientType == SectionProductIngredient.TypeEnum.ToAdd).Take(3);
                var elements = toTake.Select(query => new MenuPageContentDataTemplate(query, parentWidth)).ToList();
                foreach (var element in elements)
                    PageContentsCollection.Add(element);

                NotifyPropertyChanged();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same emptiness checks and removals as MakeSimpleMenu, but no ingredients are added.
        /// Products are reset to Unknown and deselected so that the user can choose several again.
        /// </summary>
        public bool MakeMultipleMenu(double parentWidth)
        {
            if (PageContentsCollection?.Any() != true)
                return true;

            var selectedItem = PageContentsCollection.FirstOrDefault(x => x.IsSelected);
            var toAdd = selectedItem?.Product?.GetIngredients()?.ToList();

            if (toAdd?.Any() != true)
                return true;

            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Ingredient);
            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Upgrade);
            RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Suggestion);

            foreach (var item in PageContentsCollection)
            {
                if (item.ContentType == MenuPageContentDataTemplate.ContentTypes.Product)
                {
                    item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                    item.IsSelected = false;
                    item.NotifyPropertiesChanged();
                }
            }

            NotifyPropertyChanged();
            return false;
        }
        /// <summary>
        /// When clear is true, earlier ingredient entries are removed first. Otherwise new ones are
        /// appended after them. Up to count ToAdd ingredients come from the first selected
        /// product.
        /// </summary>
        public void AddIngredientsLive(int count, bool clear)
        {
            // With clear set, RemoveUpgradeContent raises the page notification even when no
            // product turns out to be selected.
            if (clear) RemoveUpgradeContent(MenuPageContentDataTemplate.ContentTypes.Ingredient);

            var selectedProduct = SelectedItems.FirstOrDefault();
            if (selectedProduct == null) return;

            var toAdd = selectedProduct.GetIngredients().ToList();
            // Take always starts from the first ToAdd ingredient. Two calls with clear false and
            // count 2 therefore append the same two ingredients twice.
            var toTake = toAdd.Where(query => query.IngredientType == SectionProductIngredient.TypeEnum.ToAdd).Take(count);
            // Sized with AvailableWidth, whereas MakeSimpleMenu takes an explicit parentWidth. No
            // page notification is raised after the items are added.
            var elements = toTake.Select(query => new MenuPageContentDataTemplate(query, AvailableWidth)).ToList();
            foreach (var element in elements)
                PageContentsCollection.Add(element);
        }

        public MenuPageDataTemplate(SectionProductObject baseProduct, MenuLevel menu, int combinedMaxSize, CartItem cartItem, IEnumerable<SectionProductObject> selectedProducts)
        {
            Menu = menu;
            // A combined size below 2 is stored as null. Example: 1 becomes null and 3 stays 3.
            CombinedMaxSize = (combinedMaxSize >= 2) ? combinedMaxSize : null;
            var pageContent = MenuPageContentDataTemplate.GetPageContent(baseProduct, Menu, CombinedMaxSize, AvailableWidth, ProductSelectedChangedEvent, cartItem, selectedProducts);
            

            if(pageContent != null)
            {
                // Initial states are set only when the content has an upgrade. Otherwise items
                // keep whatever state GetPageContent gave them.
                if (pageContent.Any(q => q.ContentType == MenuPageContentDataTemplate.ContentTypes.Upgrade))
                {
                    var hasIngredients = pageContent?.Any(q => q.ContentType == MenuPageContentDataTemplate.ContentTypes.Ingredient) == true;
                    var hasProducts = pageContent?.Any(q => q.ContentType == MenuPageContentDataTemplate.ContentTypes.Product) == true;
                    foreach (var item in pageContent)
                    {
                        if (item.ContentType == default)
                            continue;

                        switch (item.ContentType)
                        {
                            case MenuPageContentDataTemplate.ContentTypes.Upgrade:
                                // An upgrade waits OnHold behind ingredients or is Visible when
                                // there are none. If products are present, it drops to Unknown in
                                // either case.
                                item.ContentTypeState = hasIngredients ? MenuPageContentDataTemplate.ContentTypeStates.OnHold : MenuPageContentDataTemplate.ContentTypeStates.Visible;
                                if (hasProducts) 
                                    item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                            case MenuPageContentDataTemplate.ContentTypes.Ingredient:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.OnHold;
                                break;
                            case MenuPageContentDataTemplate.ContentTypes.Product:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                            default:
                                item.ContentTypeState = MenuPageContentDataTemplate.ContentTypeStates.Unknown;
                                break;
                        }
                    }
                }
            }

            PageContentsCollection = new DataTemplateCollection<MenuPageContentDataTemplate>(pageContent);
            
            // A page whose only item is already selected, and whose base product has no
            // ingredients, is collapsed because it has nothing to choose.
            if (baseProduct != null && pageContent.Count() == 1 && pageContent.First().IsSelected && baseProduct.HasIngredients() != true)
                Visibility = Visibility.Collapsed;

            // Without a menu level, ForceModifyUpgrade still holds its false initializer at this
            // point, so the forced flag simply equals baseProduct.HasIngredients().
            if(baseProduct != null && menu == null)
                ForceModifyIngredientsVisibility = ForceModifyUpgrade == false && baseProduct.HasIngredients();
        }
    }
}
