/*
 * Builds the order summary rows from the current cart held by ApplicationManager. GetSummaryItems
 * makes one row per top-level line, meaning a line with no ParentId. Each row's ProductChilds
 * walks the cart again to collect the lines nested under it. Every row wraps one CartItem and
 * derives its name, quantity, price and button visibility from it on each read. RemoveFromCart
 * hides the row and removes its line from the cart. NotifyPropertiesChanged lets a bound view
 * re-read the derived values.
 */
using RestaurantApp;
using WinRestBooking.Unified;
using System.ComponentModel;
using SelsaRio.Core;

namespace SelsaRio.Classes
{
    public class OrderSummaryItemDataTemplate : INotifyPropertyChanged
    {
        #region Methods

        public static async Task<IEnumerable<OrderSummaryItemDataTemplate>> GetSummaryItems()
        {
            IEnumerable<OrderSummaryItemDataTemplate> items = null;

            try
            {
                var lines = ApplicationManager.Instance.CurrentCart?.Lines;
                // When CurrentCart is null, lines is null and Any throws; the catch turns that
                // into a null result.
                if (lines.Any())
                {
                    // The query is lazy: each enumeration re-reads the cart lines and builds new
                    // row objects, so two enumerations give different instances. An empty cart
                    // leaves items null.
                    items = lines.Where(query => !query.ParentId.HasValue).Select(query => new OrderSummaryItemDataTemplate(query));
                }
            }
            catch (Exception) { }

            return items;
        }

        /// <summary>
        /// Walks the tree depth-first and appends every descendant of baseItem into descendants, so each
        /// child comes right before its own children.
        /// </summary>
        private void GetDescriptionFromChildsList(List<OrderSummaryItemDataTemplate> descendants, CartItem baseItem)
        {
            if (descendants == null)
                descendants = new List<OrderSummaryItemDataTemplate>();

            // Matches lines whose ParentId equals this line's Id, searching the whole cart again
            // at every level.
            var childs = ApplicationManager.Instance.CurrentCart.Lines.Where(query => query.ParentId == baseItem.Id);

            if (!childs?.Any() ?? true)
                return;

            // Example: line A with children B and C, where B has child D, fills the list with B,
            // D, C.
            foreach(var child in childs)
            {
                descendants.Add(new OrderSummaryItemDataTemplate(child));
                GetDescriptionFromChildsList(descendants, child);
            }
        }

        #endregion

        #region Commands

        public void RemoveFromCart()
        {
            // Visibility is a plain auto-property, so a bound view sees the change only after
            // NotifyPropertiesChanged.
            Visibility = false;
            ApplicationManager.Instance.CurrentCart.Remove(Item, true, true);
        }

        #endregion

        #region Properties

        public bool Visibility { get; set; } = true;
        public string Name => Item.ProductName;
        /// <summary>
        /// A fractional quantity is rounded to the nearest whole number by Convert.ToInt32, with
        /// ties going to the even number.
        /// </summary>
        public string Quantity => Convert.ToInt32(Item.Quantity).ToString();
        /// <summary>
        /// Charges only the units not given as an offer: MenuValue 2.50, Quantity 3 and
        /// QuantityOffer 1 give 2.50 × 2 = 5.00, formatted for pt-PT.
        /// </summary>
        public string Price => UnifiedUtils.GetCurrencyString(Item.MenuValue * (Item.Quantity - Item.QuantityOffer), "pt-PT", false);
        /// <summary>
        /// Rebuilt on every read, so it follows the cart's current lines; the result is a flat
        /// depth-first list, not a nested tree.
        /// </summary>
        public List<OrderSummaryItemDataTemplate> ProductChilds
        {
            get
            {
                var list = new List<OrderSummaryItemDataTemplate>();
                GetDescriptionFromChildsList(list, Item);
                return list;
            }
        }
        /// <summary>
        /// For lines that are not delivery or packaging fees, exactly one of remove and decrease
        /// shows: remove at quantity 1 or less, decrease above 1. Fee lines show none of the three
        /// buttons.
        /// </summary>
        public bool RemoveItemButtonVisibility => Item.Quantity <= 1 && !Item.DeliveryTax && !Item.PackagingTax;
        public bool DecreaseQuantityButtonVisibility => Item.Quantity > 1 && !Item.DeliveryTax && !Item.PackagingTax;
        public bool IncreaseQuantityButtonVisibility => !Item.DeliveryTax && !Item.PackagingTax;
        public CartItem Item { get; set; }
        #endregion

        public OrderSummaryItemDataTemplate(CartItem item)
        {
            Item = item;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises change events for the values derived from Item, so a bound view re-reads them
        /// after the line changes.
        /// </summary>
        public void NotifyPropertiesChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Price)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Visibility)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantity)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemoveItemButtonVisibility)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DecreaseQuantityButtonVisibility)));
        }
        #endregion
    }
}
