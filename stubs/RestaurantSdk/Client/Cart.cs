// Stand-in for the restaurant chain's client library: the order being put together for one store.
// Lines are kept here (a menu's parts are lines under the menu's line); validation, loyalty and
// payment ask the server (Server/).
namespace RestaurantApp.Cart
{
    public enum DeliveryTypeEnum
    {
        EatIn,
        TakeAway,
    }

    public enum ValidationResult
    {
        Invalid,
        OK,
        Valid,
        Just_Bali,
        PROCESS_OK,
    }

    public class CartChangedEventArgs : EventArgs
    {
    }
}

namespace RestaurantApp
{
    public class CartItem
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public int? MenuLevel { get; set; }
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityOffer { get; set; }
        public decimal MenuValue { get; set; }
        public bool DeliveryTax { get; set; }
        public bool PackagingTax { get; set; }
        public List<Model.SectionProductIngredient> ProductIngredients { get; set; } = new();
    }
}

namespace RestaurantApp.Model
{
    using RestaurantApp.Cart;
    using RestaurantServer;

    public partial class Cart
    {
        readonly List<CartItem> lines = new();
        int lastLineId;

        public event EventHandler<CartChangedEventArgs> CartChanged;

        public long StoreId { get; set; }
        public StoreObject Store { get; internal set; }
        public DeliveryTypeEnum DeliveryType { get; private set; }
        public IReadOnlyList<CartItem> Lines => lines;

        /// <summary>Units of the top-level lines, so a menu with its parts counts once.</summary>
        public decimal Count => lines.Where(query => !query.ParentId.HasValue).Sum(query => query.Quantity);

        /// <summary>
        /// What the lines cost, worked out on every read: each line's price and priced ingredients
        /// times its unpaid units, and a line inside a menu times the units of the lines above it.
        /// </summary>
        public decimal Total => lines.Sum(query => (query.MenuValue + query.ProductIngredients.Sum(ingredient => (ingredient.Ingredient?.Price ?? 0) * ingredient.Quantity))
            * (query.Quantity - query.QuantityOffer) * UnitsAbove(query));

        public void SetTakAway() => DeliveryType = DeliveryTypeEnum.TakeAway;

        public void SetRestaurant() => DeliveryType = DeliveryTypeEnum.EatIn;

        /// <summary>Adds a line for the product (under the parent line, when given); offer makes its units free.</summary>
        public CartItem Add(SectionProductObject product, decimal quantity, List<SectionProductIngredient> ingredients, int? parentId, bool offer)
        {
            var line = AddLine(product, quantity, ingredients, lines.FirstOrDefault(query => query.Id == parentId));
            line.QuantityOffer = offer ? quantity : 0;
            OnCartChanged();
            return line;
        }

        /// <summary>
        /// Adds a line for the product, null (with errorMessage) for no product. Without a parent
        /// line it goes into the last menu line that still has a level offering it, at that level;
        /// otherwise it stands alone. A menu comes with the option of each level that has only one.
        /// </summary>
        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> hintSources, out string errorMessage, out List<SectionProductObject> removedProducts, out List<CartItem> addedLines, out int menuLevel, int parentId = -1)
        {
            var linesBefore = lines.Count;
            removedProducts = new();
            errorMessage = product == null ? "Produto inexistente." : null;
            hintSources = product?.GetSuggestions(false).ToList() ?? new();
            var line = product == null ? null : AddLine(product, quantity, null,
                parentId >= 0 ? lines.FirstOrDefault(query => query.Id == parentId) : lines.LastOrDefault(query => OpenLevel(query, product) != null));
            addedLines = lines.Skip(linesBefore).ToList();
            menuLevel = line?.MenuLevel ?? 0;
            if (line != null)
                OnCartChanged();
            return line;
        }

        /// <summary>Takes the line out of the cart, with the lines below it when withChildren.</summary>
        public void Remove(CartItem item, bool withChildren, bool raiseChanged = true)
        {
            lines.Remove(item);
            if (withChildren)
                lines.Where(query => query.ParentId == item.Id).ToList().ForEach(query => Remove(query, true, false));
            if (raiseChanged)
                OnCartChanged();
        }

        CartItem AddLine(SectionProductObject product, decimal quantity, List<SectionProductIngredient> ingredients, CartItem parent)
        {
            var line = new CartItem
            {
                Id = ++lastLineId,
                ParentId = parent?.Id,
                MenuLevel = parent == null ? null : OpenLevel(parent, product)?.Level,
                ProductId = product.product.ProductID,
                ProductName = product.productTranslation?.Name,
                Quantity = quantity,
                MenuValue = product.Price ?? 0,
                ProductIngredients = ingredients ?? product.GetIngredients().ToList(),
            };
            lines.Add(line);
            product.Id = line.Id;
            foreach (var level in Server.Current.GetMenu(Store, line.ProductId).Where(query => query.Products.Count == 1))
                AddLine(level.Products[0], 1, null, line);
            return line;
        }

        /// <summary>The first level of the line's menu that offers the product and has no line yet, or null.</summary>
        MenuLevel OpenLevel(CartItem line, SectionProductObject product)
            => Server.Current.GetMenu(Store, line.ProductId).FirstOrDefault(level => level.Products.Any(query => query.product.ProductID == product.product.ProductID)
                && !lines.Any(query => query.ParentId == line.Id && query.MenuLevel == level.Level));

        decimal UnitsAbove(CartItem line)
        {
            var parent = lines.FirstOrDefault(query => query.Id == line.ParentId);
            return parent == null ? 1 : parent.Quantity * UnitsAbove(parent);
        }

        public void Clean()
        {
            lines.Clear();
            OnCartChanged();
        }

        void OnCartChanged() => CartChanged?.Invoke(this, new CartChangedEventArgs());
    }
}
