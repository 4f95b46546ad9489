/*
 * Runs a sign-up form page. Tapping next shows a loading overlay that disables the inputs, then
 * checks, in order, the name, the email, the optional date of birth, the optional tax id and the
 * terms checkbox. The first check that fails shows an alert popup and turns the overlay off. When
 * all checks pass, the values are copied into static properties and the app navigates to the code
 * page. Each time the page appears again, OnAppearing clears any overlay left on by earlier
 * navigation.
 */
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using System.ComponentModel;

namespace SelsaRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage, INotifyPropertyChanged
    {
            #region Public properties
        /// <summary>
        /// These are static, so they outlive this page instance and change only when a submission
        /// passes every check.
        /// </summary>
        public static string SignUp_Name { get; set; }
        public static string SignUp_Nif { get; set; }
        public static string SignUp_Email { get; set; }
        /// <summary>
        /// Null when the date field was left empty.
        /// </summary>
        public static DateTime? SignUp_Date { get; set; }
        #endregion Public properties

        #region Private methods
        private void SetupDOBPicker()
        {
            // The mask gives typed text the two-two-four shape that ParseExact in
            // ValidateFormAsync expects as dd-MM-yyyy.
            DOBEntry.Behaviors.Add(new CommunityToolkit.Maui.Behaviors.MaskedBehavior() { Mask = "XX-XX-XXXX" });
        }
        /// <summary>
        /// The caller enables the overlay first, and every exit path dispatches
        /// TurnOffLoadingOverlay so the inputs become usable again.
        /// </summary>
        private async Task ValidateFormAsync()
        {
            //Validate the form, for valid emails and terms and conditions approval
            if (string.IsNullOrEmpty(NameEntry.Text))
            {
                this.ShowPopup(new Pages.PopUps.AlertPopUp(AppResources.Alert_PersonalData, AppResources.Alert_PersonalData_InvalidName, AppResources.General_Ok));
                Dispatcher.Dispatch(TurnOffLoadingOverlay);
                return;
            }

            if (!SelsaRio.Core.Utils.IsValidEmail(EmailEntry.Text))
            {
                this.ShowPopup(new Pages.PopUps.AlertPopUp(AppResources.Alert_InvalidEmail_Title, AppResources.Alert_InvalidEmail_Message, AppResources.General_Ok));
                Dispatcher.Dispatch(TurnOffLoadingOverlay);
                return;
            }
            // The date of birth is optional, so an empty field leaves this null instead of
            // failing.
            DateTime? parsedDate = null;
            if (!string.IsNullOrEmpty(DOBEntry.Text))
            {
                try
                {
                    // InvariantCulture keeps parsing independent of device settings. For example,
                    // "05-03-1990" gives 5 March 1990, while "31-02-1990" throws and shows the
                    // invalid-date alert.
                    parsedDate = DateTime.ParseExact(DOBEntry.Text, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {

                    this.ShowPopup(new Pages.PopUps.AlertPopUp(AppResources.Alert_InvalidDOB_Title, AppResources.Alert_InvalidDOB_Message, AppResources.General_Ok));
                    Dispatcher.Dispatch(TurnOffLoadingOverlay);
                    return;
                }
            }
            // The tax id is checked only when something was typed.
            if (!string.IsNullOrEmpty(NifEntry.Text))
            {
                if (!SelsaRio.Core.Utils.ValidatePortugueseTaxId(NifEntry.Text))
                {
                    this.ShowPopup(new Pages.PopUps.AlertPopUp(AppResources.Alert_InvalidNIF_Title, AppResources.Alert_InvalidNIF_Message, AppResources.General_Ok));
                    Dispatcher.Dispatch(TurnOffLoadingOverlay);
                    return;
                }
            }

            // IsChecked is compared with true, so any value other than true shows the terms alert.
            if (TermsCheckbox.IsChecked != true)
            {
                this.ShowPopup(new Pages.PopUps.AlertPopUp(AppResources.Alert_TermsAndConditions_Title, AppResources.Alert_TermsAndConditions_Text, AppResources.General_Ok));
                Dispatcher.Dispatch(TurnOffLoadingOverlay);
                return;
            }

            // The values are stored only after every check above has passed.
            SignUp_Name = NameEntry.Text;
            SignUp_Email = EmailEntry.Text;
            SignUp_Nif = NifEntry.Text;
            SignUp_Date = parsedDate;

            await SelsaRio.Core.Utils.NavigateToPage("SignUpCodePage");
            // This runs after the navigation call completes.
            Dispatcher.Dispatch(TurnOffLoadingOverlay);
        }
        private void EnableLoadingOverlay()
        {
            Loading_Border.IsVisible = true;
            Loading.IsRunning = true;
            Button_BackArrow.IsEnabled = false;
            ButtonNext.IsEnabled = false;
            NameEntry.IsEnabled = false;
            EmailEntry.IsEnabled = false;
            NifEntry.IsEnabled = false;
            DOBEntry.IsEnabled = false;
        }
        private void TurnOffLoadingOverlay()
        {
            Loading_Border.IsVisible = false;
            Loading.IsRunning = false;
            ButtonNext.IsEnabled = true;
            Button_BackArrow.IsEnabled = true;
            EmailEntry.IsEnabled = true;
            NameEntry.IsEnabled = true;
            NifEntry.IsEnabled = true;
            DOBEntry.IsEnabled = true;
        }
        #endregion Private methods

        public SignUpPage()
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML reach the page's own members.
            BindingContext = this;
        }
        private void ContentPage_Loaded(object sender, EventArgs e)
        {
            SetupDOBPicker();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This resets the overlay left on by the back, next or terms handlers when the user
            // returns to this page.
            TurnOffLoadingOverlay();
        }
        /// <summary>
        /// This moves the caret to the end after each text change, so typing continues after any
        /// characters the mask inserted.
        /// </summary>
        private void DOBEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as Entry).CursorPosition = (sender as Entry).Text.Length;
        }
        private async void BackArrow_Clicked(object sender, EventArgs e)
        {
            // Disabling the controls during navigation blocks repeated taps.
            EnableLoadingOverlay();
            await Core.Utils.NavigateToPage("..");
        }
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            EnableLoadingOverlay();
            await ValidateFormAsync();
        }
        public async void TermsCheckBoxLabelTapEvent(object sender, TappedEventArgs e)
        {
            // The overlay stays on until OnAppearing runs when the user comes back from the terms
            // page.
            EnableLoadingOverlay();
            await SelsaRio.Core.Utils.NavigateToPage("TermsAndConditionsPage");
            
        }
    }
}
