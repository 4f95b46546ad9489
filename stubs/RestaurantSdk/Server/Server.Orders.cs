// The server's orders: an order placed from a cart goes to the client's account under a new short
// number, spends the card balance chosen for it and adds the purchase to the card. The billing
// services are stand-ins as well: MB WAY and the SIBS card gateway answer that the payment was not
// made (declined) unless a test sets them to approve. MB WAY requests are printed, as SMS are.
using System.Globalization;
using RestaurantApp.Cart;
using RestaurantApp.Model;

namespace RestaurantServer
{
    public partial class Server
    {
        /// <summary>Where the stand-in SIBS gateway's payment pages are (a name that never leaves the phone).</summary>
        const string CardGatewayAddress = "https://pagamentos.sibs.test/pagamento/";

        readonly Dictionary<string, CardPayment> cardPayments = new();

        /// <summary>Whether MB WAY requests are accepted on the phone. Only tests set it.</summary>
        public bool MbWayApproves { get; set; }

        /// <summary>Whether card payments at the SIBS gateway go through. Only tests set it.</summary>
        public bool CardGatewayApproves { get; set; }

        /// <summary>Sends an MB WAY payment request to the phone and waits for the answer: true when paid.</summary>
        public bool PayByMbWay(string phone, decimal amount)
        {
            Console.WriteLine($"MB WAY to {phone}: pedido de pagamento de {amount.ToString("N2", CultureInfo.GetCultureInfo("pt-PT"))} €");
            return MbWayApproves;
        }

        /// <summary>Opens a card payment of the amount at the gateway and gives its id.</summary>
        public string OpenCardPayment(decimal amount, DateTime orderDate)
        {
            var id = Guid.NewGuid().ToString("N");
            cardPayments[id] = new CardPayment { Amount = amount, OrderDate = orderDate };
            return id;
        }

        /// <summary>The gateway's page where the card payment is made.</summary>
        public string CardPaymentAddress(string id) => CardGatewayAddress + id;

        /// <summary>
        /// Takes the card payment opened for the amount and order date: true when it was paid. A
        /// payment is taken once.
        /// </summary>
        public bool TakeCardPayment(string id, decimal amount, DateTime orderDate)
        {
            if (id == null || !cardPayments.Remove(id, out var payment))
                return false;
            return CardGatewayApproves && payment.Amount == amount && payment.OrderDate == orderDate;
        }

        /// <summary>
        /// Places the signed-in client's order and gives its new short number: the balance used is
        /// taken off the card and the purchase recorded on it. Null without a signed-in client or
        /// when the card does not have that balance.
        /// </summary>
        public string PlaceOrder(string token, StoreObject store, DeliveryTypeEnum deliveryType, decimal total, decimal balanceUsed, decimal paid, string taxNumber, DateTime date)
        {
            var account = SessionAccount(token);
            if (account == null || balanceUsed > Balance(account))
                return null;
            var order = new Order
            {
                Number = NewOrderNumber(),
                StoreId = store.store.StoreID,
                StoreName = store.entity.Name,
                Date = date,
                Total = total,
                Paid = paid,
                BalanceUsed = balanceUsed,
                DeliveryType = deliveryType.ToString(),
                TaxNumber = taxNumber,
            };
            account.Orders.Add(order);
            RecordPurchase(account, order.StoreName, paid, balanceUsed);
            return order.Number;
        }

        /// <summary>One more than the highest order number given so far: after A1042 comes A1043.</summary>
        string NewOrderNumber()
            => "A" + (accounts.SelectMany(query => query.Orders).Select(query => int.Parse(query.Number.Substring(1))).DefaultIfEmpty(1000).Max() + 1);

        class CardPayment
        {
            public decimal Amount { get; set; }
            public DateTime OrderDate { get; set; }
        }
    }
}
