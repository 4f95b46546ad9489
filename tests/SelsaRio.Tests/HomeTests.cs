/*
 * Logs in through the phone's login pages and exercises the home area: the highlights and their
 * detail page, the notifications inbox with archiving, refresh and links, and the list of recent
 * visits to rate. Some steps change Server.Current directly, such as archiving a message, or read
 * it back afterwards, such as a visit's stored rating. This checks that the app and the server
 * agree. The last theory tests ReviewModel.CanRate without the phone.
 */
using PhoneHost;
using RestaurantApp;
using RestaurantServer;
using SelsaRio.Classes;
using SelsaRio.Pages;
using SelsaRio.Pages.Coupons;
using SelsaRio.Pages.Home;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class HomeTests
    {
        /// <summary>A phone logged in through the login pages as the data's client, on the highlights.</summary>
        static Phone LoggedIn()
        {
            var phone = Phone.Start();
            phone.Tap("Button_Login");
            phone.Type("PhoneNumberEntry", "912345678");
            phone.Tap("ButtonNext");
            phone.Type("PasswordEntry", "Selsa2026");
            phone.Tap("ButtonLogin");
            // Waiting for a highlight title makes sure the highlights page has loaded before the
            // caller taps anything.
            phone.WaitFor("SALDO EM DOBRO");
            return phone;
        }

        /// <summary>
        /// Each read logs in on the server again and returns a token for the direct inbox calls.
        /// </summary>
        static string Token => Server.Current.Login("912345678", "Selsa2026");

        /// <summary>
        /// Gives the day-month-year form that the rating list shows. For example, 3 gives today's
        /// date minus three days.
        /// </summary>
        static string DaysAgo(int days) => DateTime.Today.AddDays(-days).ToString("dd-MM-yyyy");

        [Fact]
        public void HighlightsListTheHomeTextsAndOpenOneOrTheNotifications()
        {
            using var phone = LoggedIn();
            Assert.Contains("MENU VERÃO", phone.Screen);

            phone.Tap("SALDO EM DOBRO");
            Assert.Equal("Saldo em dobro", Assert.IsType<HighlightsInfoPage>(phone.CurrentPage).SelectedHighlight.HighlightName);

            phone.Back();
            phone.Tap("Notifications_Button");
            Assert.IsType<HomeNotificationsPage>(phone.CurrentPage);
        }

        [Fact]
        public void HighlightDetailsShowTheTextAndBackLeavesThem()
        {
            using var phone = LoggedIn();
            phone.Tap("SALDO EM DOBRO");
            phone.WaitFor("cada compra com o cartão acumula o dobro do saldo");
            Assert.Equal("highlights/saldo-dobro-detalhe.jpg", ((HighlightsInfoPage)phone.CurrentPage!).SelectedHighlight.DetailedImagePath);

            phone.Tap("Back_Arrow");

            Assert.IsType<HighlightsPage>(phone.CurrentPage);
            // Back must pop the info page off the stack rather than push the highlights page over
            // it.
            Assert.DoesNotContain(Shell.Current.Navigation.NavigationStack, page => page is HighlightsInfoPage);
        }

        [Fact]
        public void NotificationsAreArchivedRefreshedAndLeadWhereTheirLinkSays()
        {
            using var phone = LoggedIn();
            phone.Tap("Notifications_Button");
            phone.WaitFor("Este sábado o Selsa Rio Saldanha");
            // Element 10 is a notification whose link stays on the notifications page, while
            // element 8 leads to the coupons page.
            phone.Tap("10");
            Assert.IsType<HomeNotificationsPage>(phone.CurrentPage);
            phone.Tap("8");
            Assert.IsType<CouponsMainPage>(phone.CurrentPage);
            phone.Back();

            // Swiping the notification archives it on the server as well, so message 7003 leaves
            // the server's inbox.
            phone.Swipe("9");
            Assert.DoesNotContain("Este sábado", phone.Screen);
            Assert.DoesNotContain(Server.Current.GetInboxMessages(Token), message => message.MessageID == 7003);
            // This message is archived only on the server, so it leaves the screen only after the
            // pull-to-refresh.
            Server.Current.ArchiveInboxMessage(Token, 7002);
            phone.Refresh("RefreshViewControl");
            Assert.DoesNotContain("Tem um novo desafio", phone.Screen);

            phone.Tap("6");
            Assert.IsType<HomeRatingPage>(phone.CurrentPage);
            phone.Tap("Notifications_Menu_Button");
            phone.Tap("Rating_Menu_Button");
            Assert.IsType<HomeRatingPage>(phone.CurrentPage);
        }

        [Fact]
        public void RatingListsRecentUnratedVisitsAndRecordsTheStars()
        {
            using var phone = LoggedIn();
            phone.Tap("Notifications_Button");
            phone.Tap("Rating_Menu_Button");
            var screen = phone.WaitFor("Selsa Rio Gaia");
            // Visits from 1 and 3 days back are listed and the 2-day one is not. The 12-day visit
            // lies outside the five-day window.
            Assert.Contains(DaysAgo(1), screen);
            Assert.Contains(DaysAgo(3), screen);
            Assert.DoesNotContain(DaysAgo(2), screen);
            Assert.DoesNotContain(DaysAgo(12), screen);

            phone.Tap("6");
            // Leaving the stars page without sending shows a popup. Closing it must leave no
            // loading marker and no stored rating on visit 5003.
            phone.Back();
            Assert.NotNull(phone.Popup);
            phone.Tap("Fechar");
            Assert.Null(phone.Popup);
            Assert.DoesNotContain("[loading]", phone.Screen);
            Assert.Null(Server.Current.FindAccount("912345678").Movements.Single(visit => visit.Id == 5003).Rating);

            // Tapping the visit, choosing 4 stars and sending stores rating 4 on visit 5003 and
            // drops that visit from the list.
            phone.Tap("6");
            phone.Tap("4");
            phone.Tap("Enviar");

            Assert.DoesNotContain(DaysAgo(3), phone.Screen);
            Assert.Equal(4, Server.Current.FindAccount("912345678").Movements.Single(visit => visit.Id == 5003).Rating);
            phone.Tap("Notifications_Menu_Button");
            Assert.IsType<HomeNotificationsPage>(phone.CurrentPage);
        }

        [Theory]
        [InlineData(1, 0, true)]
        [InlineData(6, 0, false)]
        [InlineData(1, 5, false)]
        public void OnlyUnratedVisitsOfTheLastFiveDaysCanBeRated(int daysAgo, int rating, bool canRate)
        {
            // An unrated visit 1 day back can be rated. One 6 days back is too old, and one
            // already rated 5 cannot be rated again.
            var visit = new LoyaltyTransaction { DATAHORA = DateTime.Now.AddDays(-daysAgo), Classificacao = rating };

            Assert.Equal(canRate, new ReviewModel(visit).CanRate);
        }
    }
}
