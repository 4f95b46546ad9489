/*
 * Tests of the order summary and payment steps on a simulated phone, signed in with a take-away
 * cart at one store. They answer the balance and NIF questions, then pay by MB WAY or through the
 * card gateway's web view. They check both the screen and what the in-process server recorded on
 * the account (its orders and balance). Server.Current's MbWayApproves and CardGatewayApproves
 * decide whether those payments go through; while unset they are false, so payments are declined.
 * The traced prices are 6,50 for SELSA BURGER and 6,00 for SELSA FRANGO.
 */
using PhoneHost;
using RestaurantServer;
using SelsaRio.Core;
using SelsaRio.Pages.Order;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class CheckoutTests
    {
        static Server.Account Client => Server.Current.FindAccount("912345678");

        /// <summary>Signed in, take-away at Selsa Rio Saldanha with the burgers, on the summary; the card has 10,12 €.</summary>
        static Phone AtSummary(params string[] burgers)
        {
            var phone = OrderTests.OpenStore();
            Assert.True(ApplicationManager.Instance.LoyaltyManager.Login("912345678", "Selsa2026"));
            // With no burgers the cart stays empty, which the empty-cart MB WAY test relies on.
            foreach (var burger in burgers)
                OrderTests.AddProduct(phone, "HAMBÚRGUERES", burger);
            phone.Tap("FinalizeOrder_Button");
            return phone;
        }

        /// <summary>From the summary: Finalize, the answer to using the balance, and "Não" to the NIF.</summary>
        static void Checkout(Phone phone, string useBalance)
        {
            // This second tap on Finalize, now on the summary, opens the question about using the
            // card balance.
            phone.Tap("FinalizeOrder_Button");
            Assert.Contains("10,12 €", phone.Screen);
            // useBalance is the label of the answer button, "Sim" or "Não".
            phone.Tap(useBalance);
            // The NIF question comes next with 123456789 already in its entry. "Não" leaves the
            // cart without a tax number, as the null ClientTaxNumber below shows.
            Assert.Contains("\"123456789\" #VatNumberEntry", phone.Screen);
            phone.Tap("Não");
        }

        [Fact]
        public void SummaryShowsTheCartAndFollowsItsChanges()
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            Assert.Contains("Av. Fontes Pereira de Melo 42", phone.Screen);
            Assert.Contains("SELSA FRANGO", phone.Screen);
            // Both lines have quantity 1, and such a line shows no decrease button, only remove.
            Assert.DoesNotContain("DecreaseQuantity_Button", phone.Screen);

            phone.Tap("IncreaseQuantity_Button");
            // 19,00 is 12,50 + 6,50, so the first increase button raised the burger's line to 2.
            Assert.Contains("19,00 €", phone.Screen);
            phone.Tap("DecreaseQuantity_Button");
            Assert.Contains("12,50 €", phone.Screen);
            Assert.DoesNotContain("DecreaseQuantity_Button", phone.Screen);
            // The first remove button takes the burger's line away, leaving the frango's 6,00.
            phone.Tap("RemoveProduct_Button");
            Assert.DoesNotContain("SELSA BURGER", phone.Screen);
            Assert.Contains("6,00 €", phone.Screen);

            phone.Tap("MenuButton_Home");
            phone.Tap("Sim");
            Assert.IsType<Pages.HighlightsPage>(phone.CurrentPage);
            Assert.Equal(0, ApplicationManager.Instance.CurrentCart.Count);
        }

        [Fact]
        public void OrderPaidByTheBalanceIsPlacedShownAndTheCartEmptied()
        {
            using var phone = AtSummary("SELSA BURGER");
            phone.Tap("FinalizeOrder_Button");
            // "Sim" spends the balance: the 10,12 covers the 6,50, so 0,00 is left to pay.
            phone.Tap("Sim");
            phone.Type("VatNumberEntry", "234567898");
            phone.Tap("Continuar");

            // A1043 is one more than the highest order number in the data, A1042, since
            // NewOrderNumber gives the highest + 1.
            var screen = phone.WaitFor("NºA1043");
            Assert.Contains("0,00 €", screen);
            Assert.Contains("Para levar", screen);
            // The screen shows 123456789, while the order holds the typed 234567898.
            Assert.Contains("123456789", screen);
            var order = Client.Orders[^1];
            Assert.Equal(("A1043", 6.50m, 6.50m, 0m, "234567898"), (order.Number, order.Total, order.BalanceUsed, order.Paid, order.TaxNumber));
            // 10,12 − 6,50 = 3,62, so nothing is added back for a purchase with 0,00 paid.
            Assert.Equal(3.62m, Server.Balance(Client));
            Assert.Empty(ApplicationManager.Instance.CurrentCart.Lines);
        }

        [Theory]
        [InlineData("Sim", "2,38 €")]
        [InlineData("Não", "12,50 €")]
        public void BalanceAnswerSetsWhatIsLeftToPay(string useBalance, string toPay)
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            Checkout(phone, useBalance);

            Assert.Contains("\"MB WAY\" #Button_MBWay", phone.Screen);
            Assert.Contains("\"Cartão bancário\" #Button_Card", phone.Screen);
            Assert.Equal(toPay, Assert.IsType<OrderSummaryPage>(phone.CurrentPage).TotalPriceValue);
            Assert.Null(ApplicationManager.Instance.CurrentCart.ClientTaxNumber);
        }

        [Fact]
        public void BalanceSpentMeanwhileStopsTheCheckoutWithItsError()
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            phone.Tap("FinalizeOrder_Button");
            Assert.Contains("10,12 €", phone.Screen);
            // Spends 5,00 of the balance in a store while the question is open.
            Server.Current.RecordPurchase(Client, "Selsa Rio Gaia", 0m, 5m);
            // The question showed 10,12, but the card now holds 5,12, so answering "Sim" ends in
            // the error popup.
            phone.Tap("Sim");

            Assert.Contains("Não foi possível concluir o seu pedido", phone.Screen);
            phone.Tap("OK");
            Assert.Null(phone.Popup);
            Assert.Equal("12,50 €", Assert.IsType<OrderSummaryPage>(phone.CurrentPage).TotalPriceValue);
            phone.Tap("FinalizeOrder_Button");
            // Asking again shows the balance as it is now: 10,12 − 5,00 = 5,12.
            Assert.Contains("5,12 €", phone.Screen);
        }

        [Fact]
        public void StoreWithoutMbWayOrCardShowsTheNoMethodsText()
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            // Keeps only ONLINE-type methods in the open store's list, so neither MB WAY nor card
            // is offered.
            ApplicationManager.Store.PaymentMethods.RemoveAll(query => query.MethodType != RestaurantApp.Model.PaymentMethodStore.PayMethodType.ONLINE);
            Checkout(phone, "Não");

            Assert.Contains("Não existem métodos de pagamento disponíveis.", phone.Screen);
            Assert.DoesNotContain("#Button_MBWay", phone.Screen);
        }

        [Fact]
        public void MbWayChecksThePhoneAndShowsTheDeclinedPayment()
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            Checkout(phone, "Não");
            phone.Tap("Button_MBWay");
            phone.Type("PhoneNumberEntry", "812345678");
            phone.Tap("Button_Pay");
            Assert.Contains("Número inválido", phone.Screen);
            phone.Tap("Fechar");

            phone.Type("PhoneNumberEntry", "912345678");
            phone.Tap("Button_Pay");
            // Output holds what the server printed, with the amount formatted for pt-PT with two
            // decimals.
            Assert.Contains("MB WAY to 912345678: pedido de pagamento de 12,50 €", phone.Output);
            Assert.Contains("Não foi possível concluir o pagamento", phone.Screen);
            phone.Tap("OK");
            Assert.Contains("#Button_Pay", phone.Screen);
            // The account keeps its one order from the data, so the declined payment placed none.
            Assert.Single(Client.Orders);
        }

        [Fact]
        public void MbWayAnswersAnEmptyCartWithItsErrorPopup()
        {
            using var phone = AtSummary();
            // Goes straight to the MB WAY page with an empty cart.
            phone.Go("MBWayPaymentPage");
            phone.Type("PhoneNumberEntry", "912345678");
            phone.Tap("Button_Pay");
            Assert.Contains("Não foi possível concluir o pagamento", phone.Screen);
        }

        [Fact]
        public void MbWayApprovedPlacesTheOrderAndShowsIt()
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            // Set before paying, because PayByMbWay answers with the flag's value at the moment it
            // is called.
            Server.Current.MbWayApproves = true;
            Checkout(phone, "Sim");
            phone.Tap("Button_MBWay");
            phone.Type("PhoneNumberEntry", "912345678");
            phone.Tap("Button_Pay");
            phone.Tap("Continuar");

            var screen = phone.WaitFor("NºA1043");
            Assert.Contains("2,38 €", screen);
            Assert.Equal((10.12m, 2.38m), (Client.Orders[^1].BalanceUsed, Client.Orders[^1].Paid));
            // The whole 10,12 is spent, and the 2,38 paid earns 0,12 back.
            Assert.Equal(0.12m, Server.Balance(Client));
            Assert.Empty(ApplicationManager.Instance.CurrentCart.Lines);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CardPaymentIsTakenOnTheGatewayConfirmation(bool approves)
        {
            using var phone = AtSummary("SELSA BURGER", "SELSA FRANGO");
            Server.Current.CardGatewayApproves = approves;
            Checkout(phone, "Sim");
            phone.Tap("Button_Card");
            // The web view opens the gateway address followed by the new payment's id.
            Assert.Contains("url https://pagamentos.sibs.test/pagamento/", phone.Screen);
            // A gateway page other than the confirmation places no order.
            phone.Navigate("SibsPayment_WebView", "https://pagamentos.sibs.test/3ds");
            Assert.Single(Client.Orders);

            // At the confirmation address the outcome shows. If approved, a second order is
            // placed; if declined, the error popup appears and the order count stays 1.
            phone.Navigate("SibsPayment_WebView", "https://pagamentos.sibs.test/CONFIRMSIBS");
            Assert.Contains(approves ? "Continuar" : "Não foi possível concluir o pagamento", phone.Screen);
            Assert.Equal(approves ? 2 : 1, Client.Orders.Count);
            if (!approves)
            {
                phone.Tap("OK");
                Assert.IsType<OrderSummaryPage>(phone.CurrentPage);
            }
        }
    }
}
