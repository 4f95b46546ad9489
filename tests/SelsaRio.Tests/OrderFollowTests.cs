/*
 * Opens the order-follow page twice. A signed-in client sees a past order from twelve days ago and
 * can go back to the profile. A phone that is not signed in first sees the final message popup set
 * on EventViewModel, then the empty-list text.
 */
using PhoneHost;
using Restaurant.Attributes;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class OrderFollowTests
    {
        [Fact]
        public void OrderFollowPageShowsTheClientsOrdersAndGoesBack()
        {
            using var phone = ProfileTests.SignedIn();
            phone.Go("OrderFollowPage");
            Assert.Contains($"Restaurante\n  Valor\n    - {DateTime.Today.AddDays(-12):dd/MM/yyyy}\n    Selsa Rio Saldanha\n    18,50 €", phone.Screen);

            phone.Tap("Back_Arrow");
            Assert.Equal("ProfileMainPage", phone.CurrentPage?.GetType().Name);
        }

        [Fact]
        public void OrderFollowPageShowsNoOrdersAndTheFinalMessageWhenThereIsOne()
        {
            using var phone = Phone.Start();
            // Set before navigating, so the page finds the message when it opens.
            EventViewModel.GetFinalMessageFromPedidoRealizado = "O seu pedido foi entregue.";
            phone.Go("OrderFollowPage");

            Assert.Contains("O seu pedido foi entregue.", phone.Screen);
            phone.Tap("OK");
            Assert.Contains("Não existem registos para mostrar.", phone.Screen);
        }
    }
}
