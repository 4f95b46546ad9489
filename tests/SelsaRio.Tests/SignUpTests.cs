/*
 * Drives sign-up from the phone number screen through the form, the SMS code and the password
 * steps, then checks the server's account and card. AtForm and FillForm set up the common starting
 * point. Codes are read with LoginTests.LastCode from the phone's output.
 */
using PhoneHost;
using RestaurantServer;

namespace SelsaRio.Tests
{
    [Collection("Phone")]
    public class SignUpTests
    {
        /// <summary>
        /// A number with no account, so AtForm lands on the sign-up form instead of the
        /// already-registered error.
        /// </summary>
        const string Unknown = "936111222";

        static Phone AtForm(string number = Unknown)
        {
            var phone = Phone.Start();
            phone.Tap("Button_SignUp");
            phone.Type("PhoneNumberEntry", number);
            phone.Tap("ButtonNext");
            return phone;
        }

        static void FillForm(Phone phone)
        {
            phone.Type("NameEntry", "Rui Costa");
            phone.Type("EmailEntry", "rui.costa@example.pt");
            // Eight digits are typed without separators, and the form shows them back with dashes,
            // as the tests assert.
            phone.Type("DOBEntry", "14071988");
            phone.Type("NifEntry", "123456789");
        }

        [Fact]
        public void SignUpRegistersAClientWithACardWhoThenLogsIn()
        {
            using var phone = AtForm();
            FillForm(phone);
            Assert.Contains("\"14-07-1988\" #DOBEntry", phone.Screen);
            phone.Tap("TermsCheckbox");
            phone.Tap("ButtonNext");
            phone.Type("SMSCodeEntry", LoginTests.LastCode(phone, Unknown));
            phone.Tap("ButtonNext");
            phone.Type("PasswordEntry", "Rio2026x");
            phone.Type("ConfirmPasswordEntry", "Rio2026x");
            phone.Tap("ButtonNext");
            Assert.Contains("Registo concluído com sucesso!", phone.Screen);
            phone.Tap("ButtonSuccessfulSignUpNext");
            phone.Type("PasswordEntry", "Rio2026x");
            phone.Tap("ButtonLogin");
            Assert.Contains("== HighlightsPage ==", phone.Screen);

            var card = Server.Current.FindAccount(Unknown).Card;
            // The card number is expected to be the fixed prefix 2800 followed by the nine-digit
            // phone number, thirteen characters in all.
            Assert.Equal(("2800" + Unknown, "Rui Costa", "rui.costa@example.pt", "123456789", new DateTime(1988, 7, 14)),
                (Server.Current.GetCardForPhone(Unknown), card.Nome, card.Email, card.Contribuinte, card.Dn));
        }

        [Fact]
        public void RegisteredNumberLeadsToLoginWhoseUnknownNumberLeadsBack()
        {
            using var phone = AtForm("912345678");
            // A registered number stops at an error screen, and its next button leads into the
            // login flow.
            Assert.Contains("NÚMERO JÁ REGISTADO", phone.Screen);
            phone.Tap("Button_ErrorNext");
            Assert.Contains("== LoginPhoneNumberPage ==", phone.Screen);

            phone.Type("PhoneNumberEntry", Unknown);
            phone.Tap("ButtonNext");
            Assert.Contains("NÚMERO NÃO REGISTADO", phone.Screen);
        }

        [Fact]
        public void FormCodeAndPasswordChecksStopWithTheirPopups()
        {
            using var phone = AtForm();
            // Each row types one value, taps next and expects one popup. The typed value clears
            // the check that failed before, so the next check in order (name, e-mail, date, NIF,
            // terms) is the one that fails.
            var steps = new (string Entry, string Text, string Popup)[]
            {
                ("NameEntry", "", "Introduza um nome válido."),
                ("NameEntry", "Rui Costa", "Introduza um endereço de e-mail válido."),
                ("EmailEntry", "rui.costa@example.pt", "Introduza uma data de nascimento válida."),
                ("DOBEntry", "14071988", "Introduza um NIF válido com 9 dígitos."),
                ("NifEntry", "123456789", "Para continuar, tem de aceitar os Termos e Condições."),
            };
            // Bad e-mail, date and NIF values are entered first, so every step after the name
            // still has a failing field to expose.
            phone.Type("EmailEntry", "rui.costa@example");
            phone.Type("DOBEntry", "31021990");
            // Nine digits, yet still expected to fail the NIF check.
            phone.Type("NifEntry", "123456780");
            foreach (var (entry, text, popup) in steps)
            {
                phone.Type(entry, text);
                phone.Tap("ButtonNext");
                Assert.Contains(popup, phone.Screen);
                phone.Tap("OK");
                Assert.Contains("== SignUpPage ==", phone.Screen);
            }

            phone.Tap("TermsCheckbox");
            phone.Tap("ButtonNext");
            var first = LoginTests.LastCode(phone, Unknown);
            // First a code that is too short, then four digits chosen to differ from the real
            // code, so both tries must be refused.
            foreach (var code in new[] { "12", first == "0000" ? "1111" : "0000" })
            {
                phone.Type("SMSCodeEntry", code);
                phone.Tap("ButtonNext");
                Assert.Contains("O código introduzido não é válido.", phone.Screen);
                phone.Tap("OK");
            }
            phone.Tap("ResendCode_Button");
            // Splitting on the marker and subtracting one counts its occurrences: two sends, the
            // first one and the resend.
            Assert.Equal(2, phone.Output.Split("SMS to " + Unknown).Length - 1);
            phone.Type("SMSCodeEntry", LoginTests.LastCode(phone, Unknown));
            phone.Tap("ButtonNext");

            phone.Type("PasswordEntry", "Rio2026x");
            phone.Type("ConfirmPasswordEntry", "Rio2026y");
            phone.Tap("ButtonNext");
            Assert.Contains("As palavras-passe não coincidem.", phone.Screen);
            // Mismatched passwords stop the flow before any account exists.
            Assert.Null(Server.Current.FindAccount(Unknown));
        }

        [Fact]
        public void TermsShowCmsTextAndBackKeepsTheForm()
        {
            using var phone = AtForm();
            FillForm(phone);
            phone.Tap("SecondTip");
            Assert.Contains("O saldo do cartão não é convertível em dinheiro", phone.Screen);
            phone.Tap("Back_Arrow_Button");
            // Going back from the terms keeps the typed values on the form.
            Assert.Contains("\"Rui Costa\" #NameEntry", phone.Screen);
            Assert.Contains("\"14-07-1988\" #DOBEntry", phone.Screen);
        }
    }
}
