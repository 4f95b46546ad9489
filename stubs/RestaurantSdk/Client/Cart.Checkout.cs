// Stand-in for the restaurant chain's client library: the cart's checkout — loyalty card, invoice
// tax number and payment, asked of the server (Server/).
using RestaurantApp.Cart;
using RestaurantServer;

namespace RestaurantApp.Model
{
    public partial class Cart
    {
        decimal loyaltyRebate;
        decimal appliedRebate;
        string cardPaymentId;

        /// <summary>The manager whose signed-in client orders with this cart.</summary>
        internal Manager Manager { get; set; }

        /// <summary>What is left to pay: the total less the card balance applied to it.</summary>
        public decimal TotalWithDiscount => Math.Max(Total - appliedRebate, 0m);
        public string ClientTaxNumber { get; set; }
        public object WinRestRequest { get; set; }
        public string ShortTransactionId { get; internal set; }
        public LoyaltyCardInformation LoyaltyCardInformation { get; internal set; }

        string SessionToken => Manager?.SessionToken;

        /// <summary>Drops the card balance chosen for this order.</summary>
        public void ResetLoyalty()
        {
            loyaltyRebate = 0m;
            appliedRebate = 0m;
        }

        /// <summary>Valid when there is something to order; otherwise Invalid, or an exception with throwException.</summary>
        public ValidationResult Validate(bool throwException)
        {
            if (Lines.Any(query => !query.ParentId.HasValue) && Lines.All(query => query.Quantity > 0))
                return ValidationResult.Valid;
            if (throwException)
                throw new InvalidOperationException("O carrinho não tem artigos para encomendar.");
            return ValidationResult.Invalid;
        }

        /// <summary>
        /// Validates the cart and reads the signed-in client's card: its balance and tax number
        /// (no card information without a signed-in client).
        /// </summary>
        public ValidationResult ValidateWithLoyalty(bool refresh)
        {
            if (Validate(false) != ValidationResult.Valid)
                return ValidationResult.Invalid;
            var client = SessionToken == null ? null : Server.Current.GetClient(SessionToken);
            LoyaltyCardInformation = client == null ? null : new LoyaltyCardInformation
            {
                MoneyBalance = Server.Current.GetBalance(SessionToken) ?? 0m,
                TaxNumber = client.Contribuinte,
            };
            return ValidationResult.OK;
        }

        /// <summary>Chooses the card balance to spend on this order; ApplyLoyalty applies it.</summary>
        public void RebateLoyaltyMoney(decimal amount)
        {
            loyaltyRebate = amount;
            OnCartChanged();
        }

        /// <summary>
        /// Applies the card to the order with the balance chosen to spend: OK when the card has that
        /// balance and the order that total.
        /// </summary>
        public ValidationResult ApplyLoyalty(bool refresh)
        {
            if (loyaltyRebate < 0 || loyaltyRebate > Total || loyaltyRebate > (Server.Current.GetBalance(SessionToken) ?? 0m))
                return ValidationResult.Invalid;
            appliedRebate = loyaltyRebate;
            return ValidationResult.OK;
        }

        /// <summary>Places the order paid at the store with cashValue; with payNow the cash must cover what is left to pay.</summary>
        public ValidationResult OrderAndPayStoreCash(PaymentMethodStore paymentMethod, double cashValue, DateTime orderDate, bool payNow, string observations, string tableNumber, string pagerNumber)
        {
            if (Validate(false) != ValidationResult.Valid || payNow && TotalWithDiscount > (decimal)cashValue)
                return ValidationResult.Invalid;
            return PlaceOrder(orderDate) ? ValidationResult.OK : ValidationResult.Invalid;
        }

        /// <summary>Asks MB WAY for the payment on the phone, waiting for the answer; Valid when paid and the order placed.</summary>
        public ValidationResult OrderAndPayMBWAY(PaymentMethodStore paymentMethod, string phoneNumber, DateTime orderDate)
        {
            if (Validate(false) != ValidationResult.Valid || !Server.Current.PayByMbWay(phoneNumber, TotalWithDiscount))
                return ValidationResult.Invalid;
            return PlaceOrder(orderDate) ? ValidationResult.Valid : ValidationResult.Invalid;
        }

        /// <summary>Opens a card payment of what is left to pay at the SIBS gateway and gives its page's address.</summary>
        public string GetSibsURL(PaymentMethodStore paymentMethod, DateTime orderDate)
        {
            cardPaymentId = Server.Current.OpenCardPayment(TotalWithDiscount, orderDate);
            return Server.Current.CardPaymentAddress(cardPaymentId);
        }

        /// <summary>PROCESS_OK when the gateway has the card payment opened for this order paid, and the order is placed.</summary>
        public ValidationResult OrderAndPaySibs(DateTime orderDate)
        {
            if (!Server.Current.TakeCardPayment(cardPaymentId, TotalWithDiscount, orderDate))
                return ValidationResult.Invalid;
            return PlaceOrder(orderDate) ? ValidationResult.PROCESS_OK : ValidationResult.Invalid;
        }

        bool PlaceOrder(DateTime orderDate)
        {
            var number = Server.Current.PlaceOrder(SessionToken, Store, DeliveryType, Total, Total - TotalWithDiscount, TotalWithDiscount, ClientTaxNumber, orderDate);
            if (number == null)
                return false;
            ShortTransactionId = number;
            return true;
        }
    }

    public class LoyaltyCardInformation
    {
        public decimal MoneyBalance { get; set; }
        public string TaxNumber { get; set; }
    }
}
