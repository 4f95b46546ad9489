/*
 * Carries a popup's result to event handlers in one of three shapes: a delivery type with a store,
 * a rating for a transaction, or a single string. Each constructor fills only its own properties;
 * the rest keep their defaults.
 */
using RestaurantApp.Cart;

namespace SelsaRio.Classes
{
    public class PopupEventArgs : EventArgs
    {
        public DeliveryTypeEnum Delivery_Type { get; }
        public StoreLocationDataTemplate StoreTemplate { get; }
        public int Classification { get; }
        public long Transaction_id { get; }
        public string String_Value { get; }

        public PopupEventArgs(DeliveryTypeEnum delivery_type, StoreLocationDataTemplate store_template)
        {
            Delivery_Type = delivery_type;
            StoreTemplate = store_template;
        }

        public PopupEventArgs(int classification, long transaction_id)
        {
            Classification = classification;
            Transaction_id = transaction_id;
        }

        public PopupEventArgs(string string_value)
        {
            String_Value = string_value;
        }
    }
}
