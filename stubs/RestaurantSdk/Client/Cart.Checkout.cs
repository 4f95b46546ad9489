// Stand-in for the restaurant chain's client library: the cart's checkout — loyalty card, invoice
// tax number and payment, asked of the server (Server/).
using RestaurantApp.Cart;

namespace RestaurantApp.Model
{
    public partial class Cart
    {
        public decimal TotalWithDiscount => throw new NotImplementedException();
        public string ClientTaxNumber { get; set; }
        public object WinRestRequest { get; set; }
        public string ShortTransactionId { get; internal set; }
        public LoyaltyCardInformation LoyaltyCardInformation { get; internal set; }

        public void ResetLoyalty() => throw new NotImplementedException();

        public ValidationResult Validate(bool throwException) => throw new NotImplementedException();

        public ValidationResult ValidateWithLoyalty(bool refresh) => throw new NotImplementedException();

        public void RebateLoyaltyMoney(decimal amount) => throw new NotImplementedException();

        public ValidationResult ApplyLoyalty(bool refresh) => throw new NotImplementedException();

        public ValidationResult OrderAndPayStoreCash(PaymentMethodStore paymentMethod, double cashValue, DateTime orderDate, bool payNow, string observations, string tableNumber, string pagerNumber)
            => throw new NotImplementedException();

        public ValidationResult OrderAndPayMBWAY(PaymentMethodStore paymentMethod, string phoneNumber, DateTime orderDate) => throw new NotImplementedException();

        public string GetSibsURL(PaymentMethodStore paymentMethod, DateTime orderDate) => throw new NotImplementedException();

        public ValidationResult OrderAndPaySibs(DateTime orderDate) => throw new NotImplementedException();
    }

    public class LoyaltyCardInformation
    {
        public decimal MoneyBalance { get; set; }
        public string TaxNumber { get; set; }
    }
}
