// Stand-in for the restaurant chain's client library: the order being put together for one store.
// Lines are kept here; validation, loyalty and payment ask the server (Server/).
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

        public decimal Total => throw new NotImplementedException();

        public void SetTakAway() => DeliveryType = DeliveryTypeEnum.TakeAway;

        public void SetRestaurant() => DeliveryType = DeliveryTypeEnum.EatIn;

        public CartItem Add(SectionProductObject product, decimal quantity, List<SectionProductIngredient> ingredients, int? parentId, bool offer)
        {
            throw new NotImplementedException();
        }

        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> hintSources, out string errorMessage, out List<SectionProductObject> removedProducts, out List<CartItem> addedLines, out int menuLevel, int parentId = -1)
        {
            throw new NotImplementedException();
        }

        public void Remove(CartItem item, bool withChildren, bool raiseChanged = true)
        {
            throw new NotImplementedException();
        }

        public void Clean()
        {
            lines.Clear();
            OnCartChanged();
        }

        void OnCartChanged() => CartChanged?.Invoke(this, new CartChangedEventArgs());
    }
}
