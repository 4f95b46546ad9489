/*
 * Checks where the app lands when it starts: the login choice, an update prompt that opens the
 * store, or the highlights page when a session was saved.
 */
using PhoneHost;
using SelsaRio.Core;
using SelsaRio.Pages;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        const string Client = "912345678", Password = "Selsa2026";

        [Fact]
        public void StartShowsLoginOrSendsAnOldVersionToTheStore()
        {
            using var phone = Phone.Start();
            Assert.Contains("[1] button \"Entrar\" #Button_Login", phone.Screen);
            Assert.Contains("[2] button \"Registar\" #Button_SignUp", phone.Screen);

            // A minimum version set high enough that the app falls below it forces the update
            // prompt on restart. The finally block clears it so later tests start normally.
            Environment.SetEnvironmentVariable("RESTAURANT_MIN_APP_VERSION", "9.0");
            try
            {
                phone.Restart();
            }
            finally
            {
                Environment.SetEnvironmentVariable("RESTAURANT_MIN_APP_VERSION", null);
            }
            Assert.Contains("Atualização", phone.Screen);
            phone.Tap("OK");
            // Launched records the store link opened by OK.
            Assert.Equal(["market://details?id=SelsaRio"], phone.Launched);
            Assert.IsType<MainPage>(phone.CurrentPage);
        }

        [Fact]
        public void SavedSessionStartsOnHighlights()
        {
            using var phone = Phone.Start();
            Assert.True(ApplicationManager.Instance.LoyaltyManager.Login(Client, Password));

            // Landing on highlights shows the login survived the restart.
            phone.Restart();

            Assert.IsType<HighlightsPage>(phone.CurrentPage);
        }
    }
}
