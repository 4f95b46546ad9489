/*
 * Drives the profile menu end to end. Each test starts a Phone, signs in, taps and types on the
 * rendered controls, then checks both the screen text and the server's account record. Client
 * reads that record afresh on every use, so the assertions see what the app actually sent,
 * including the record's removal.
 */
using PhoneHost;
using RestaurantServer;
using SelsaRio.Core;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class ProfileTests
    {
        /// <summary>A phone signed in as the data's client, on the profile menu.</summary>
        internal static Phone SignedIn(string route = "ProfileMainPage")
        {
            var phone = Phone.Start();
            // Signs in through the app's own manager instead of the login screens, so each test
            // begins past authentication. The assert stops the test at once if the seeded
            // credentials are refused.
            Assert.True(ApplicationManager.Instance.LoyaltyManager.Login("912345678", "Selsa2026"));
            phone.Go(route);
            return phone;
        }

        /// <summary>
        /// Looked up on each access rather than cached, so it reflects edits, added orders and
        /// deletion, and it is null once the account is gone.
        /// </summary>
        static Server.Account Client => Server.Current.FindAccount("912345678");

        [Fact]
        public void PersonalDataIsSavedAndShownAgain()
        {
            using var phone = SignedIn();
            phone.Tap("PersonalData_Button");
            // The phone number is expected grouped in threes and marked disabled on the form.
            Assert.Contains("\"912 345 678\" #PhoneNumberEntry (disabled)", phone.WaitFor("Ana Ribeiro"));

            phone.Type("NameEntry", "Ana Sofia Ribeiro");
            phone.Type("EmailEntry", "ana.sofia@example.pt");
            // The date is typed day first, and the server must then hold the same day, month and
            // year in Dn.
            phone.Type("DatePicker", "07-04-1991");
            phone.Tap("SavePersonalData_Button");
            phone.WaitFor("As suas alterações foram guardadas com sucesso.");
            phone.Tap("OK");

            // Checks the server's card, which proves the save left the phone and did not just
            // update the form.
            Assert.Equal(("Ana Sofia Ribeiro", "ana.sofia@example.pt", new DateTime(1991, 4, 7)), (Client.Card.Nome, Client.Card.Email, Client.Card.Dn));
            phone.Tap("PersonalData_Button");
            Assert.Contains("\"ana.sofia@example.pt\"", phone.WaitFor("Ana Sofia Ribeiro"));
        }

        [Theory]
        [InlineData("NameEntry", "Ana 2", "Introduza um nome válido.")]
        [InlineData("EmailEntry", "ana@", "Introduza um endereço de e-mail válido.")]
        [InlineData("VatNumberEntry", "12345678A", "Introduza um NIF válido com 9 dígitos.")]
        public void PersonalDataChecksRefuseAndSaveNothing(string entry, string text, string message)
        {
            using var phone = SignedIn();
            phone.Tap("PersonalData_Button");
            phone.WaitFor("Ana Ribeiro");

            // Each row breaks one field while the others keep their loaded values, so the popup
            // names a single failing check and the server card must keep its seed values.
            phone.Type(entry, text);
            phone.Tap("SavePersonalData_Button");

            phone.WaitFor(message);
            Assert.Equal(("Ana Ribeiro", "ana.ribeiro@example.pt", "123456789"), (Client.Card.Nome, Client.Card.Email, Client.Card.Contribuinte));
        }

        [Theory]
        [InlineData("PrivacyPolicy_Button", "nunca são cedidos a terceiros")]
        [InlineData("UserTerms_Button", "clientes com mais de 16 anos")]
        [InlineData("OurHistory_Button", "abriu em Lisboa em 1998")]
        public void LegalTextsShowTheServerTextAndLeadOn(string menuButton, string text)
        {
            using var phone = SignedIn();
            phone.Tap(menuButton);
            phone.WaitFor(text);
            phone.Tap("Back_Arrow");
            Assert.Equal("ProfileMainPage", phone.CurrentPage?.GetType().Name);

            phone.Tap(menuButton);
            phone.WaitFor(text);
            phone.Tap("MenuButton_Card");
            Assert.Equal("CardMainPage", phone.CurrentPage?.GetType().Name);
        }

        [Fact]
        public void MyOrdersListsTheOrdersPlacedThroughTheApp()
        {
            using var phone = SignedIn();
            // Added straight to the server account after sign-in, so the list has to come from the
            // server when the screen opens.
            Client.Orders.Add(new Server.Order { Number = "B2001", StoreName = "Selsa Rio Gaia", Date = new DateTime(2026, 1, 20, 13, 0, 0), Total = 9.9m });
            phone.Tap("OrderHistory_Button");
            var screen = phone.WaitFor("A1042");
            // Each order renders as indented lines of number, store, date and total, and the total
            // 9.9m shows as 9,90 € with a comma decimal.
            Assert.Contains("B2001\n    Selsa Rio Gaia\n    20/01/2026\n    9,90 €", screen);
            Assert.Contains("Selsa Rio Saldanha", screen);

            // Clearing the orders and reopening the screen must show the empty message, so the
            // list is fetched again on each visit.
            Client.Orders.Clear();
            phone.Tap("Back_Arrow");
            phone.Tap("OrderHistory_Button");
            phone.WaitFor("Não existem registos para mostrar.");
        }

        [Fact]
        public void LogoutAsksAndEndsTheSessionOnThePhone()
        {
            using var phone = SignedIn();
            phone.Tap("Terminar sessão");
            phone.Tap("Não");
            Assert.Equal("ProfileMainPage", phone.CurrentPage?.GetType().Name);

            phone.Tap("Terminar sessão");
            phone.Tap("Sim");
            Assert.Equal("LoginSignUpPage", phone.CurrentPage?.GetType().Name);
            // After a restart the app still opens at login, so logging out left no saved session
            // behind.
            phone.Restart();
            Assert.Equal("LoginSignUpPage", phone.CurrentPage?.GetType().Name);
        }

        [Fact]
        public void DeletingTheAccountForgetsTheClient()
        {
            using var phone = SignedIn();
            phone.Tap("RightToForget_Button");
            phone.Tap("Sim");
            phone.WaitFor("Os seus dados foram eliminados com sucesso.");
            phone.Tap("OK");

            Assert.Equal("LoginSignUpPage", phone.CurrentPage?.GetType().Name);
            Assert.Null(Client);
            // The old credentials no longer log in on the server either.
            Assert.Null(Server.Current.Login("912345678", "Selsa2026"));
        }
    }
}
