/*
 * Drives the login flow against the test server: the phone number entry, the password, the path
 * from an unknown number to sign-up, and password recovery by SMS code. Each sent SMS appears as a
 * line in the phone's output, and LastCode reads the code back from there. After a login or a
 * recovery, a restart checks that the session is kept. The server is also queried directly to see
 * which passwords still work.
 */
using System.Text.RegularExpressions;
using PhoneHost;
using RestaurantServer;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class LoginTests
    {
        const string Client = "912345678", Password = "Selsa2026", Unknown = "936111222";

        /// <summary>The last one-time code the server sent by SMS to the phone.</summary>
        internal static string LastCode(Phone phone, string number)
            => Regex.Matches(phone.Output, $@"SMS to {number}: .* (\d{{4}})").Last().Groups[1].Value;

        static Phone AtPassword(string number = Client)
        {
            var phone = Phone.Start();
            phone.Tap("Button_Login");
            phone.Type("PhoneNumberEntry", number);
            // The entry shows the nine digits as three groups of three separated by spaces.
            Assert.Contains("\"" + number[..3] + " " + number[3..6] + " " + number[6..] + "\" #PhoneNumberEntry", phone.Screen);
            phone.Tap("ButtonNext");
            return phone;
        }

        [Fact]
        public void LoginReachesHighlightsAndTheNextStartStaysThere()
        {
            using var phone = AtPassword();
            phone.Type("PasswordEntry", Password);
            // Revealing the password puts its plain text in the entry on the screen.
            phone.Tap("SeePassword_Button");
            Assert.Contains("\"Selsa2026\" #PasswordEntry", phone.Screen);
            phone.Tap("ButtonLogin");
            Assert.Contains("== HighlightsPage ==", phone.Screen);

            // After a restart the app opens straight on the highlights, so the login persists.
            phone.Restart();
            Assert.Contains("== HighlightsPage ==", phone.Screen);
        }

        [Fact]
        public void InvalidNumberStaysAndUnknownNumberLeadsToSignUp()
        {
            using var phone = Phone.Start();
            phone.Tap("Button_Login");
            // A five-digit number is refused with a popup, and the page stays where it is.
            phone.Type("PhoneNumberEntry", "91234");
            phone.Tap("ButtonNext");
            Assert.Contains("Número inválido", phone.Screen);
            phone.Tap("Fechar");
            Assert.Contains("== LoginPhoneNumberPage ==", phone.Screen);

            phone.Type("PhoneNumberEntry", Unknown);
            // Pressing Enter in the entry acts like the next button.
            phone.Enter("PhoneNumberEntry");
            Assert.Contains("NÚMERO NÃO REGISTADO", phone.Screen);
            phone.Tap("Button_ErrorNext");
            Assert.Contains("== SignUpPage ==", phone.Screen);
        }

        [Fact]
        public void WrongOrBlankPasswordShowsThePopupAndClearsTheEntry()
        {
            using var phone = AtPassword();
            // A wrong password and one of only spaces give the same error, and both empty the
            // entry back to its placeholder.
            foreach (var password in new[] { "Selsa2025", "  " })
            {
                phone.Type("PasswordEntry", password);
                phone.Tap("ButtonLogin");
                Assert.Contains("A palavra-passe introduzida não está correta.", phone.Screen);
                phone.Tap("OK");
                Assert.Contains("[Palavra-passe] #PasswordEntry", phone.Screen);
            }
        }

        [Fact]
        public void RecoveryWithTheSmsCodeSetsANewPassword()
        {
            using var phone = AtPassword();
            phone.Tap("ForgotPassword_Button");
            Assert.Contains("Introduza o código que recebeu por SMS.", phone.Screen);
            phone.Tap("OK");
            phone.Tap("ResendCode_Button");
            Assert.Contains("Enviámos um novo código por SMS.", phone.Screen);
            phone.Tap("OK");
            var code = LastCode(phone, Client);
            // There are two SMS lines: one when recovery starts and one for the resend.
            Assert.Equal(2, Regex.Matches(phone.Output, "SMS to " + Client).Count);

            // Picks a code certain to differ from the real one.
            phone.Type("SMSCodeEntry", code == "0000" ? "1111" : "0000");
            phone.Tap("ButtonNext");
            Assert.Contains("O código introduzido não é válido.", phone.Screen);
            phone.Tap("OK");
            phone.Type("SMSCodeEntry", code);
            phone.Tap("ButtonNext");

            phone.Type("PasswordEntry", "NovaSenha7");
            phone.Type("ConfirmPasswordEntry", "NovaSenha8");
            phone.Tap("ButtonNext");
            Assert.Contains("As palavras-passe não coincidem.", phone.Screen);
            phone.Tap("OK");
            phone.Type("ConfirmPasswordEntry", "NovaSenha7");
            phone.Tap("ButtonNext");
            Assert.Contains("A sua palavra-passe foi alterada com sucesso.", phone.Screen);
            phone.Tap("OK");
            Assert.Contains("== HighlightsPage ==", phone.Screen);

            // Afterwards the old password and the SMS code both fail, and only the new password
            // logs in.
            Assert.Null(Server.Current.Login(Client, Password));
            Assert.Null(Server.Current.Login(Client, code));
            Assert.NotNull(Server.Current.Login(Client, "NovaSenha7"));
            phone.Restart();
            Assert.Contains("== HighlightsPage ==", phone.Screen);
        }
    }
}
