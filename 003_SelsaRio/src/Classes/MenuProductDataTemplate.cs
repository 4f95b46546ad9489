/*
 * Turns menu data into display rows for a product list. Each row wraps one product, one product
 * family, or stands for a navigation entry such as Next or Previous. Its computed properties
 * supply the text, price, image, alignment and visibility a view binds to. GetProductsForFamily
 * flattens a family and its subfamilies into product rows only. Name and PriceString are cached in
 * private backing properties once they hold a non-null value, so later changes to CustomName or
 * Product do not reach them.
 */
using RestaurantApp.Model;
using WinRestBooking.Unified;
using SelsaRio.Core;

namespace SelsaRio.Classes
{
    public class MenuProductDataTemplate
    {
        #region Public Methods

        /// <summary>
        /// Builds one list of the family's own products followed by every subfamily's products (the
        /// subfamily entries built on the way are dropped). A null family returns null, and any
        /// failure inside returns an empty list.
        /// </summary>
        public static async Task<List<MenuProductDataTemplate>> GetProductsForFamily(SectionProductFamilyObject productFamily)
        {
            if (productFamily == null)
                return null;
            // Task.Yield makes the method hand control back to its caller before any list work
            // starts, so the caller's await always resumes asynchronously.
            await Task.Yield();

            List<MenuProductDataTemplate> items = null;
            try
            {
                var currentManager = ApplicationManager.Instance;
                // The flattening runs on a worker thread, on a copy of the family's Products list,
                // so a later call does not find the subfamily products in it again.
                await Task.Run(() => {
                    // A missing SubFamilies list counts as empty. A subfamily whose own Products
                    // is null makes AddRange throw; items is still unset at that point, so the
                    // catch leads to an empty result.
                    var subFamilies = productFamily.SubFamilies ?? Enumerable.Empty<SectionProductFamilyObject>().ToList();
                    var products    = (productFamily.Products ?? Enumerable.Empty<SectionProductObject>()).ToList();

                    foreach(var subfamily in subFamilies)
                    {
                        products.AddRange(subfamily.Products);
                    }
                    // The subfamily items are built with the family constructor, which leaves
                    // Product null.
                    items = subFamilies.Select(query => new MenuProductDataTemplate(query))
                                       .Concat(products.Select(query => new MenuProductDataTemplate(query)))
                                       ?.ToList();
            });
            }
            catch (Exception) { }

            // Drops the subfamily rows, which have no Product, and also any row built from a null
            // entry in a Products list. Example: a family with products P1 and P2 and one
            // subfamily S holding P3 gives S, P1, P2, P3, and after this step P1, P2, P3.
            items?.RemoveAll(query => query.Product == null);

            return items ?? new List<MenuProductDataTemplate>();
        }

        #endregion

        #region Properties

        public SectionProductObject    Product { get; private set; }
        public SectionProductFamilyObject ProductFamily { get; private set; }
        public NavigatableItemTypes ItemType { get; private set; }

        /// <summary>
        /// Product and family rows return the wrapped object; every other row type returns its
        /// boxed ItemType value, so the tag of a Next row is the enum value Next.
        /// </summary>
        public object TagObject
        {
            get
            {
                if (ItemType == NavigatableItemTypes.Product)
                    return Product;
                if (ItemType == NavigatableItemTypes.ProductFamily)
                    return ProductFamily;

                return ItemType;
            }
        }

        /// <summary>
        /// Only product and family rows show their product area; Menu, Next, Previous and
        /// NotDefined rows collapse it.
        /// </summary>
        public Visibility ProductVisibility
        {
            get
            {
                if (ItemType != NavigatableItemTypes.Product && ItemType != NavigatableItemTypes.ProductFamily)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public TextAlignment NameAlignment
        {
            get
            {
                var answer = TextAlignment.Start;
                if (ItemType == NavigatableItemTypes.ProductFamily)
                    answer = TextAlignment.Center;
                return answer;
            }
        }

        /// <summary>
        /// Reads PriceString, which formats and caches the price on first use, and shows the price
        /// only when that text is not blank.
        /// </summary>
        public Visibility PriceVisibility
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(PriceString))
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public Visibility PreviousVisibility
        {
            get
            {
                if (ItemType != NavigatableItemTypes.Previous)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility NextVisibility
        {
            get
            {
                if (ItemType != NavigatableItemTypes.Next)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public string CustomName { get; set; }
        private string _Name { get; set; }
        /// <summary>
        /// Computed on first read and kept in _Name, so changes made afterwards are not reflected.
        /// </summary>
        public string Name 
        { 
            get 
            {
                // A CustomName is used as a composite format string: {0} is the product's
                // SuggestionOfferQuantity, {1} its translated name and {2} PriceString. For
                // example "{0} x {1}" with 2 and "Bolo" gives "2 x Bolo". Without CustomName,
                // product and family rows use their translated name upper-cased with the invariant
                // culture, or "" when it is missing. Other row types leave _Name null, so it is
                // recomputed and null on every read.
                if(_Name == null)
                {
                    if (!string.IsNullOrEmpty(CustomName))
                        _Name = string.Format(CustomName, Product.SuggestionOfferQuantity, Product?.productTranslation?.Name, PriceString);
                    else
                    {
                        switch (ItemType)
                        {
                            case NavigatableItemTypes.Product:
                                _Name = Product?.productTranslation?.Name?.ToUpperInvariant() ?? "";
                                break;
                            case NavigatableItemTypes.ProductFamily:
                                _Name = ProductFamily?.productFamilyTranslation?.Name?.ToUpperInvariant() ?? "";
                                break;
                        }
                    }
                }
                return _Name;
            } 
        }

        /// <summary>
        /// Product rows give the ProductID and family rows the ProductFamilyID; other rows, or a
        /// missing inner product or family object, give null.
        /// </summary>
        public long? Id 
        { 
            get 
            {
                if (ItemType == NavigatableItemTypes.Product)
                    return Product?.product?.ProductID;
                if (ItemType == NavigatableItemTypes.ProductFamily)
                    return ProductFamily?.productFamily?.ProductFamilyID;
                return null;
            }
        }

        /// <summary>
        /// Only product rows have a price; family and navigation rows return null.
        /// </summary>
        public decimal? Price
        {
            get
            {
                if (ItemType == NavigatableItemTypes.Product)
                    return Product?.Price;
                return null;
            }
        }

        private string _PriceString { get; set; }
        public string PriceString
        {
            get
            {
                // Formatted with the pt-PT culture and kept, so a later price change does not
                // reach this string; a null result from GetCurrencyString is retried on each read.
                if(_PriceString == null)
                    _PriceString = UnifiedUtils.GetCurrencyString(Price, "pt-PT", true);
                return _PriceString;
            }
        }
        /// <summary>
        /// Uses the product's first image at reduced size; family and navigation rows, and products
        /// without images, pass a null path.
        /// </summary>
        public ImageSource Image 
        { 
            get 
            { 
                return AndroidMediaManager.GetImageSource(Product?.images?.FirstOrDefault()?.ProductImagePath, AndroidMediaManager.ImageSize.Reduced);             
            } 
        }

        public string ImagePath
        {
            get 
            { 
                return Product?.images?.FirstOrDefault()?.ProductImagePath;            
            }
        }

        #endregion

        /// <summary>
        /// The chained constructor sets ItemType to Product first; then the product and the
        /// optional name format are stored.
        /// </summary>
        public MenuProductDataTemplate(SectionProductObject product, string customName = null) : this(NavigatableItemTypes.Product)
        {
            Product = product;
            CustomName = customName;
        }

        public MenuProductDataTemplate(SectionProductFamilyObject productFamily) : this(NavigatableItemTypes.ProductFamily)
        {
            ProductFamily = productFamily;
        }

        /// <summary>
        /// Used directly for navigation rows such as Next and Previous, which wrap neither a
        /// product nor a family.
        /// </summary>
        public MenuProductDataTemplate(NavigatableItemTypes itemType)
        {
            ItemType = itemType;
        }

        public enum NavigatableItemTypes
        {
            /// <summary>
            /// NotDefined is pinned to 0, so a default value means no type; the other members
            /// follow as 1 to 5.
            /// </summary>
            NotDefined = 0,
            Menu,
            Product,
            ProductFamily,
            Next,
            Previous
        }
    }
}
