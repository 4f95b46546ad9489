/*
 * Turns a menu level or a single product into bindable view-model items for a menu page:
 * selectable products, hidden base products, upgrade banners, suggestions and add-type extra
 * ingredients. GetPageContent builds the list, restores earlier choices from the current cart
 * lines and from a given product selection, and writes private fields directly so that this
 * restore raises no events. GetAllUpgrades adds one upgrade item for each step of a product's
 * upgrade chain. After that, the IsSelected and Quantity setters keep selection and count
 * consistent and call NotifyPropertiesChanged, which refreshes every computed display property at
 * once.
 */
using SelsaRio.Core;
using RestaurantApp;
using RestaurantApp.Model;
using System.ComponentModel;
using WinRestBooking.Unified;
using static SelsaRio.Core.AndroidMediaManager;
using static RestaurantApp.Model.SectionProductIngredient;

namespace SelsaRio.Classes
{
    public class MenuPageContentDataTemplate : INotifyPropertyChanged
    {
        /// <summary>
        /// Caps how many add-type ingredients GetPageContent lists as extras for a single product.
        /// </summary>
        private const int ExtrasCountFromIngredients = 3;
        private bool _isSelected = false;
        private int _quantity = 0;

        public enum ContentTypes
        {
            Hidden = 0,
            Product = 1,
            Upgrade = 2,
            Suggestion = 3,
            Ingredient = 4
        }

        public enum ContentTypeStates
        {
            Unknown = 0,
            OnHold = 1,
            Processed = 2,
            Visible = 3,
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// These layout sizes are static, so one assignment applies to every item; the instance
        /// getters next to them only expose the shared values to bindings.
        /// </summary>
        public static int ChosenMenuProductFrameWidth { get; set; }
        public static int ChosenMenuProductFrameHeight { get; set; }
        public int ButtonAddHeight => _ButtonAddHeight;
        public static int _ButtonAddHeight { get; set; }
        public int ButtonCounterSuggestionWidth => _ButtonCounterSuggestionWidth;
        public static int _ButtonCounterSuggestionWidth { get; set; }
        public int ButtonCounterWidth => _ButtonCounterWidth;
        public static int _ButtonCounterWidth { get; set; }
        public int ButtonAddWidth => _ButtonAddWidth;
        public static int _ButtonAddWidth { get; set; }
        public int CheckBoxSize => _CheckBoxSize;
        public static int _CheckBoxSize { get; set; }
        public int IngredientRowHeight => _IngredientRowHeight;
        public static int _IngredientRowHeight { get; set; }
        public int ChosenMenuProductCounterSize => _ChosenMenuProductCounterSize;
        public static int _ChosenMenuProductCounterSize { get; set; }
        public static int _ProductsPageHeaderFrameHeight { get; set; }
        public static int ProductCollectionSpanSize { get; set; }

        public bool IsUpgrade
        {
            get
            {
                if (this.ContentType == ContentTypes.Upgrade)
                    return true;

                return false;
            }
        }

        public SectionProductIngredient Ingredient { get; }
        public SectionProductObject Product { get; }
        public ContentTypes ContentType { get; set; }
        public ContentTypeStates ContentTypeState { get; set; }
        public double Width { get; }

        /// <summary>
        /// Only Product and Suggestion items can be selected; for any other content type the setter
        /// does nothing.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (ContentType != ContentTypes.Product && ContentType != ContentTypes.Suggestion)
                    return;

                if (value == _isSelected)
                    return;

                // The field is set before Quantity is changed. Setting Quantity to 0 calls back
                // into this setter with false, and that call stops at the equality check instead
                // of recursing.
                _isSelected = value;

                // Quantity ignores this write unless the item has an ingredient or a
                // CombinedMaxSize. For a plain product, selection therefore shows as 1 only
                // through the Quantity getter.
                Quantity = _isSelected ? 1 : 0;

                this.NotifyPropertiesChanged();

                // Suggestion picks are cleared on every change of selection, whether it turns on
                // or off.
                this.SelectedSuggestions.Clear();
            }
        }
        /// <summary>
        /// When set, this is the upper limit for Quantity, and it turns on the product counter.
        /// </summary>
        public int? CombinedMaxSize { get; set; }
        public int Quantity
        {
            // A selected item whose stored count is still 0 reports 1, so a selection always
            // counts at least once.
            get => _quantity == 0 && _isSelected ? 1 : _quantity;
            set
            {
                // Plain products without a combined limit keep their quantity fixed; only
                // ingredients and combined-size products can be counted.
                if (this.Ingredient == null && !this.CombinedMaxSize.HasValue)
                    return;

                var minQuantity = 0;
                // The limit is taken from CombinedMaxSize first, then from the ingredient's
                // MaxQuantity, then 1. For example, with CombinedMaxSize 3, setting 5 stores 3 and
                // setting -2 stores 0.
                var maxQuantity = CombinedMaxSize ?? Ingredient?.MaxQuantity ?? 1;

                if (value < minQuantity)
                    value = minQuantity;

                if (value > maxQuantity)
                    value = maxQuantity;

                if (value == _quantity)
                    return;

                // Reaching 0 also deselects the item, so the counter hides and the item returns to
                // its unselected look.
                if (value == minQuantity)
                    IsSelected = false;

                _quantity = value;

                if (this.Ingredient != null)
                    this.Ingredient.Quantity = value;

                this.NotifyPropertiesChanged();
            }
        }
        public bool CanIncrement { get; set; }
        public Dictionary<SectionProductObject, int> SelectedSuggestions { get; private set; }
        public string HighlightText { get; }
        /// <summary>
        /// Returns an empty string when the product or its translation is missing.
        /// </summary>
        public string ProductName => Product?.productTranslation?.Name?.ToUpperInvariant() ?? "";
        public string ProductPrice
        {
            get
            {
                // The currency text is formatted for the pt-PT culture, and the " +" prefix is
                // added only when that text is not blank.
                var price = UnifiedUtils.GetCurrencyString(Product?.Price, "pt-PT");
                if (!string.IsNullOrWhiteSpace(price))
                    price = " +" + price;

                return price;
            }
        }
        public ImageSource ProductImage => AndroidMediaManager.GetImageSource(Product, size: ImageSize.Reduced);
        /// <summary>
        /// An ingredient item shows its ingredient's name; other items fall back to the product's
        /// name.
        /// </summary>
        public string Name => Ingredient?.Ingredient?.productTranslation?.Name ?? Product?.productTranslation?.Name;
        public ImageSource Image => MediaManager.GetCompleteUrl(Ingredient?.Ingredient);
        public string PriceString
        {
            get
            {
                var price = Ingredient?.Ingredient?.Price;
                if (!price.HasValue)
                    return "";

                return UnifiedUtils.GetCurrencyString(price) ?? "";
            }
        }
        public string TotalPriceString
        {
            get
            {
                var price = Ingredient?.Ingredient?.Price;
                if (!price.HasValue)
                    return "";

                // The unit price is multiplied by the effective Quantity. For example, a price of
                // 0.5 with quantity 3 is formatted as +1.5 in currency.
                return $"+{UnifiedUtils.GetCurrencyString(price * this.Quantity)}";
            }
        }
        public double ElementWidth { get; }
        public double ElementHeight { get; }
        public bool ProductVisibility
        {
            get
            {
                // Product items stay visible until their state becomes Processed; every other
                // content type is hidden.
                if (ContentType == ContentTypes.Product)
                {
                    if (ContentTypeState == ContentTypeStates.Processed)
                        return false;

                    return true;
                }

                return this.ContentType == ContentTypes.Product;
            }
        }
        public double ProductBackgroundHeight
        {
            get
            {
                // The 7.5 margins on top and bottom leave 285 of the 300 height. A selected item
                // uses all 285; an unselected one uses 285 × 0.45 = 128.25.
                var margin = new Thickness(7.5d, 7.5d, 7.5d, 7.5d);
                var result = 300 - (margin.Top + margin.Bottom);
                return this.IsSelected ? result : result * 0.45;
            }
        }
        public double ProductShadowOpacity => this.IsSelected ? 0.4 : 0.08;
        public bool ProductSelectedTickVisibility => this.IsSelected ? true : false;
        public bool ProductPriceVisibility
        {
            get
            {
                // Upgrade items never show a price, and neither do items whose counter is visible;
                // every other item shows one.
                if (this.ContentType == ContentTypes.Upgrade)
                    return false;

                if (this.ProductCounterVisibility)
                    return false;

                if (!this.ProductCounterVisibility)
                    return true;

                return string.IsNullOrWhiteSpace(this.ProductPrice) ? false : true;
            }
            set
            {
            }
        }
        public bool HighlightVisibility
        {
            get
            {
                // An upgrade banner is shown only in the OnHold or Visible state. A suggestion is
                // highlighted only while it is selected.
                if (this.ContentType == ContentTypes.Upgrade)
                {
                    switch (this.ContentTypeState)
                    {
                        case ContentTypeStates.Unknown:
                        case ContentTypeStates.Processed:
                            return false;
                        default:
                            return true;
                    }
                }
                else if (this.ContentType == ContentTypes.Suggestion)
                {
                    if (!this.IsSelected)
                        return false;
                    else
                        return true;
                }


                return false;
            }
        }
        public Microsoft.Maui.Controls.SolidColorBrush HighlightBackground
        {
            get
            {
                return null;
            }
        }
        public string HighlightTitle
        {
            get
            {
                var result = "";
                // The upgrade price difference is computed for every content type, but it only
                // reaches the text when the chosen title contains a {0} placeholder for
                // string.Format.
                var productDiference = UnifiedUtils.GetCurrencyString(this.Product?.GetProductUpgradeValueDiference());

                switch (this.ContentType)
                {
                    case ContentTypes.Upgrade:
                        try
                        {
                            // Any exception from looking up the upgrade leaves the title empty;
                            // the formatted difference is still applied to that empty text.
                            result = this.Product?.GetProductUpgradeObject()?.Name ?? "";
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case ContentTypes.Suggestion:
                        result = Product.productTranslation?.SuggestionText ?? "";
                        break;
                }

                return string.Format(result, productDiference);
            }
        }
        public string HighlightMessage
        {
            get
            {
                var result = "";
                switch (this.ContentType)
                {
                    case ContentTypes.Upgrade:
                        try
                        {
                            result = this.Product?.GetProductUpgradeObject()?.Description ?? "";
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case ContentTypes.Suggestion:
                        var subItems = Product.GetSuggestions(false);
                        // Suggestion prices of 0.1 or less are ignored. For example, with prices
                        // 0, 1.5 and 2 the message is +1.5 in currency, while an all-free list
                        // leaves it empty.
                        var minValue = subItems?.Where(query => query.Price > 0.1m)
                                               ?.Min(query => query.Price) ?? 0.1m;
                        if (minValue > 0.1m)
                            result = $"+{UnifiedUtils.GetCurrencyString(minValue)}";
                        break;
                }

                return result;
            }
        }
        public string HighlightAction
        {
            get
            {
                var result = "";
                switch (this.ContentType)
                {
                    case ContentTypes.Upgrade:
                        try
                        {
                            result = this.Product?.GetProductUpgradeObject()?.Action ?? "";
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case ContentTypes.Suggestion:
                        // This fixed text is returned as is for every suggestion item.
                        result = "ADICIONA EXTRA PH";
                        break;
                }

                return result;
            }
        }
        public string HighlightExtraValue
        {
            get
            {
                var productDiference = UnifiedUtils.GetCurrencyString(this.Product?.GetProductUpgradeValueDiference());

                return "+" + productDiference;
            }
        }
        public decimal? UpgradeBasePrice { get; set; }
        public decimal? UpgradeExtraPrice { get; set; }
        public string UpgradeExtraPriceValue
        {
            get
            {
                if (this.ContentType == ContentTypes.Upgrade)
                {
                    // A difference is produced only when both prices are above 0.1. For example,
                    // 9.5 and 7 give "+2.5", using decimal's default formatting rather than a
                    // currency string. Otherwise the result is null.
                    if (this.UpgradeExtraPrice > 0.1m)
                    {
                        if (this.UpgradeBasePrice > 0.1m)
                        {
                            try
                            {
                                return $"+{this.UpgradeExtraPrice.Value - this.UpgradeBasePrice.Value}";
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                }
                return null;
            }
        }
        public bool IsSelectedUpgrade { get; set; }
        public bool ExtraVisibility
        {
            get
            {
                // Ingredient items appear as extras until they are marked Processed.
                if (this.ContentType == ContentTypes.Ingredient)
                {
                    if (ContentTypeState == ContentTypeStates.Processed)
                        return false;

                    return true;
                }

                return false;
            }
        }
        public bool TotalPriceVisibility
        {
            get
            {
                // The total price shows only for add-type ingredients with a positive quantity and
                // a unit price above 0.1.
                var result = this.Ingredient == null ? false
                            : this.Ingredient.IngredientType != TypeEnum.Add ? false
                            : (this.Quantity > 0 && this.Ingredient?.Ingredient?.Price > 0.1m) ? true
                            : false;

                return result;
            }
        }
        public bool RemoveVisibility
        {
            get
            {
                if (this.Ingredient == null)
                    return false;

                if (this.Ingredient.IngredientType != TypeEnum.Remove)
                    return false;

                // A remove-type ingredient shows its remove button only while its quantity is 0.
                return this.Quantity == 0;
            }
        }
        public bool AddVisibility
        {
            get
            {
                if (this.Ingredient == null)
                    return false;

                if (this.Ingredient.IngredientType != TypeEnum.Add)
                    return false;

                // For add-type ingredients, the add button (quantity 0) and the counter (quantity
                // above 0) are mutually exclusive.
                return this.Quantity == 0;
            }
        }
        public bool IngredientCounterVisibility
        {
            get
            {
                if (this.Ingredient?.IngredientType != TypeEnum.Add)
                    return false;

                return this.Quantity > 0;
            }
        }
        public bool ProductCounterVisibility
        {
            get
            {
                // The counter replaces the product name only for selected items that have a
                // combined size limit.
                return this.IsSelected && CombinedMaxSize != null;
            }
        }
        public bool ProductIncrementVisibility
        {
            get
            {
                // When CombinedMaxSize is null, the lifted comparison is false, so the increment
                // button stays hidden.
                return this.IsSelected && this.Quantity < this.CombinedMaxSize;
            }
        }
        public bool ProductNameVisibility
        {
            get
            {
                return !this.ProductCounterVisibility;
            }
        }
        public bool IngredientsButtonVisibility { get; private set; }

        /// <summary>
        /// Walks the upgrade chain one step per recursive call. Each step adds an Upgrade item
        /// built from the current product, whose extra price is the target's price and whose base
        /// price is the same parent price at every level. The walk ends when a product has no
        /// upgrade or its upgrade points back to itself.
        /// </summary>
        public static void GetAllUpgrades(List<MenuPageContentDataTemplate> contents, SectionProductObject baseProduct, double productItemWidth, decimal? baseProductParentPrice)
        {

            var currentProductUpgrade = baseProduct.GetProductUpgradeObject();

            if (currentProductUpgrade != null && currentProductUpgrade.ProductUpgradeID != baseProduct.product.ProductID)
            {
                var productUpgrade = ApplicationManager.Instance.GetProduct(baseProduct.Store, currentProductUpgrade.ProductUpgradeID);
                var productUpgradeTemplateData = new MenuPageContentDataTemplate(baseProduct, ContentTypes.Upgrade, productItemWidth);
                productUpgradeTemplateData.UpgradeExtraPrice = productUpgrade?.Price;
                productUpgradeTemplateData.UpgradeBasePrice = baseProductParentPrice;

                contents.Add(productUpgradeTemplateData);
                // The next step starts from the upgrade target. If the upgrade cannot be found,
                // this becomes null and the chain stops.
                baseProduct = ApplicationManager.Instance.GetProduct(baseProduct.Store, currentProductUpgrade.ProductUpgradeID);
            }
            else
            {
                return;
            }

            if (baseProduct != null)
                GetAllUpgrades(contents, baseProduct, productItemWidth, baseProductParentPrice);
        }

        public static IEnumerable<MenuPageContentDataTemplate> GetPageContent(SectionProductObject baseProduct, MenuLevel menu, int? combinedMaxSize, double parentWidth, EventHandler<bool> productSelectedChanged, CartItem cartItem, IEnumerable<SectionProductObject> selectedProducts)
        {
            // Returns null only when both inputs are missing; a missing menu with a base product
            // still yields a list.
            if (baseProduct == null && menu == null)
                return null;

            List<MenuPageContentDataTemplate> result = null;
            try
            {
                var subItems = (menu?.Products ?? Enumerable.Empty<SectionProductObject>());
                // A menu without products, or no menu at all, falls back to a one-item list
                // holding the base product.
                if (!subItems.Any())
                {
                    subItems = new SectionProductObject[] { baseProduct };
                }

                var numberOfColumns = 4;
                // Every product tile gets a quarter of the parent width, for example 200 for a
                // parent width of 800.
                var productItemWidth = (parentWidth / numberOfColumns);
                result = subItems.Select(query => {
                    // Every entry starts as a Product item sharing the same combined limit, which
                    // later turns on counting.
                    return new MenuPageContentDataTemplate(query, ContentTypes.Product, productItemWidth)
                    {
                        CombinedMaxSize = combinedMaxSize
                    };
                }).ToList();


                var cartItemChilds = new List<CartItem>();
                var ingredients = new List<SectionProductIngredient>();
                if (cartItem != null)
                {
                    var lines = ApplicationManager.Instance.CurrentCart.Lines;

                    cartItemChilds.Add(cartItem);
                    // Count is read on every pass, so lines added in the loop are visited too.
                    // This walks the whole tree of lines under the edited cart item, breadth
                    // first.
                    for (int i = 0; i < cartItemChilds.Count; i++)
                    {
                        cartItemChilds.AddRange(lines.Where(query => query.ParentId == cartItemChilds[i].Id));
                    }

                    foreach (var childCartItem in cartItemChilds)
                    {
                        // Ingredient choices are collected only from cart lines whose product
                        // appears on this page.
                        if (subItems.Any(query => query.product.ProductID == childCartItem.ProductId))
                        {
                            ingredients.AddRange(childCartItem.ProductIngredients);
                        }
                    }
                }


                // A page with one non-menu product shows no product tile: it is hidden and
                // preselected, and its extras are listed instead.
                if (!result.Any() || (result.Count(query => query.ContentType == ContentTypes.Product) == 1 && !result.First().Product.IsMenu))
                {
                    var firstProduct = result[result.FindIndex(query => query.ContentType == ContentTypes.Product)];
                    firstProduct.ContentType = ContentTypes.Hidden;
                    // The field is written directly, so the setter's type check, Quantity change,
                    // notification and clearing of suggestions are all skipped.
                    firstProduct._isSelected = true;
                    
                    var ingredientsList = firstProduct.Product.GetIngredients().ToList();
                    if (ingredients.Any())
                    {
                        foreach (var ingredient in ingredientsList)
                        {
                            // Cart ingredients are matched by ProductIngredientID, and their
                            // quantities are copied onto the product's ingredient objects before
                            // the extras are built.
                            var cartIngredient = ingredients.FirstOrDefault(query => query.ProductIngredientID == ingredient.ProductIngredientID);
                            if (cartIngredient != null)
                            {
                                ingredient.Quantity = cartIngredient.Quantity;
                            }
                        }
                    }

                    // Only the first ExtrasCountFromIngredients add-type ingredients are shown.
                    // For example, with 5 add ingredients only 3 appear, and remove-type ones are
                    // never listed here. Each entry starts at its ingredient's quantity, the one
                    // restored from the cart when a line is edited.
                    result.AddRange(ingredientsList.Where(query => query.IngredientType == TypeEnum.Add).Take(ExtrasCountFromIngredients).Select(query => new MenuPageContentDataTemplate(query, parentWidth) { _quantity = query.Quantity }));
                }

                // Restoring the selection runs over every entry, ingredient items included,
                // matching them by their Product's ID.
                if (cartItemChilds?.Any() == true || (selectedProducts != null && selectedProducts.Any()))
                {
                    foreach (var pageDataTemplate in result)
                    {
                        // The selection is counted by product ID. For example, a product that
                        // appears twice in selectedProducts is marked selected and, when a
                        // combined limit exists, gets a quantity of 2. This count is not clamped
                        // to the limit.
                        var selectedProductCount = selectedProducts == null ? 0 : selectedProducts.Count(query => query?.product.ProductID == pageDataTemplate.Product.product.ProductID);
                        if (selectedProductCount > 0)
                        {
                            pageDataTemplate._isSelected = true;
                            if (combinedMaxSize.HasValue)
                            {
                                pageDataTemplate._quantity = selectedProductCount;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // When an exception is swallowed above, the list built so far, or null, is returned.
            return result;
        }

        /// <summary>
        /// The display properties are computed getters that raise nothing on their own. Both
        /// setters call this method to refresh the whole set of bindings after any change of
        /// selection or count.
        /// </summary>
        public void NotifyPropertiesChanged()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductBackgroundHeight)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductShadowOpacity)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductSelectedTickVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantity)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalPriceString)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HighlightVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalPriceVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemoveVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AddVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IngredientCounterVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IngredientIncrementVisibility"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductCounterVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductIncrementVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductNameVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IngredientsButtonVisibility)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExtraVisibility)));
        }

        /// <summary>
        /// The ingredient's own product becomes Product, so name, image, price and selection
        /// matching all use it.
        /// </summary>
        public MenuPageContentDataTemplate(SectionProductIngredient ingredient, double width) : this(ingredient.Ingredient, ContentTypes.Ingredient, width)
        {
            Ingredient = ingredient;
        }

        private MenuPageContentDataTemplate(SectionProductObject product, ContentTypes contentType, double width)
        {
            Product = product;
            ContentType = contentType;
            Width = width;
            this.SelectedSuggestions = new Dictionary<SectionProductObject, int>();
        }

        /// <summary>
        /// Only Product is set here: ContentType stays at its zero value Hidden, and
        /// SelectedSuggestions stays null.
        /// </summary>
        public MenuPageContentDataTemplate(SectionProductObject product)
        {
            Product = product;
        }
    }
}
