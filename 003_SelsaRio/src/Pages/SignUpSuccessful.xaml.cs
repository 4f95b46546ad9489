/*
 * Code-behind for the post-sign-up page, whose button clears the pages pushed above the root and
 * opens the login password page with the phone number entered during sign-up.
 */
using SelsaRio.Core;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRio.Pages
{
    public partial class SignUpSuccessful
    {
        public SignUpSuccessful()
        {
            InitializeComponent();
        }

        private async void ButtonSuccessfulSignUpNext_Clicked(object sender, EventArgs e)
        {

            // Copied to an array so removals don't alter the collection being iterated. The loop
            // stops at index 1, keeping the root page at index 0.
            var navigationStack = Shell.Current.Navigation.NavigationStack.ToArray();
            for (int i = navigationStack.Length - 1; i > 0; i--)
            {
                Shell.Current.Navigation.RemovePage(navigationStack[i]);
            }

            // Kept disabled while the navigation is awaited, so repeated taps don't start another
            // one.
            ButtonSuccessfulSignUpNext.IsEnabled = false;

            var parameters = new Dictionary<string, object> { { nameof(SignUp.SignUpPhoneNumberPage.UserPhoneNumber), SignUp.SignUpPhoneNumberPage.UserPhoneNumber } };
            await Utils.NavigateToPage(nameof(LoginPasswordPage), parameters, isAbsoluteRoute: false);

            ButtonSuccessfulSignUpNext.IsEnabled = true;
        }
    }
}
