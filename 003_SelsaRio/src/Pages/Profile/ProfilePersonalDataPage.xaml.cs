/*
 * Shows the loyalty client's personal data in editable fields, saves the edits and can delete the
 * account. When the Loaded handler runs, it shows the loading overlay and fetches the record on a
 * worker thread into the shared profile field. ApplyData then copies it into the entries, the
 * overlay is lifted, and the phone mask is attached. Saving validates the entries, writes them
 * back into that same profile object and sends it through UpdateCardInfo. Deleting asks for
 * confirmation, calls ForgetClient, logs out and navigates to the login page. EnableLoadingOverlay
 * and TurnOffLoadingOverlay bracket each slow step and disable or re-enable the controls with it.
 */
using System.ComponentModel;
using RestaurantApp;
using SelsaRio.Core;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using WinRestBooking.Unified;
using SelsaRio.Pages.PopUps;

namespace SelsaRio.Pages.Profile
{
    public partial class ProfilePersonalDataPage : ContentPage, INotifyPropertyChanged
    {
        ///////////////////////////////////////////////////////////////////////////
        //
        // Task:    Load the personal data
        //
        ///////////////////////////////////////////////////////////////////////////

        //
        //
        //
        //
        // Properties:
        //
        LoyaltyClient profile { get; set; } = null;


        //
        //
        //
        //
        // Functions
        //
        async Task LoadProfileAsync()
        {
            // The fetch runs on a pool thread so the UI stays responsive. Its result lands in the
            // profile field, which ApplyData, CheckForProfileChanges and SaveProfileChanges all
            // read.
            await Task.Run(() =>
            {
                profile = ApplicationManager.Instance.LoyaltyManager?.GetCardInfo();
            });

            // A null here covers both a missing LoyaltyManager (the ?. yields null) and
            // GetCardInfo returning null. The entries stay empty, and the overlay is still lifted
            // so the page can be used or left.
            if (profile == null)
            {
                this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.ProfilePersonalDataPage_LoadDataError_Message, AppResources.General_Ok));
                // Dispatch posts the overlay change to the UI thread, whichever thread this
                // continuation runs on.
                this.Dispatcher.Dispatch(TurnOffLoadingOverlay);
                return;
            }

            ApplyData();
            this.Dispatcher.Dispatch(TurnOffLoadingOverlay);
        }

        void ApplyData()
        {
            // ApplyData may be reached off the UI thread. In that case the same assignments are
            // queued on the dispatcher and the method returns before they run, so both branches
            // must be kept identical.
            if (this.Dispatcher.IsDispatchRequired)
            {
                this.Dispatcher.Dispatch(() =>
                {
                    NameEntry.Text                      = profile.Nome;
                    // A missing birth date shows DateTime.MinValue, the same value the constructor
                    // uses for an empty picker.
                    DatePicker.Date                     = profile.Dn.HasValue ? profile.Dn.Value.Date : DateTime.MinValue;
                    EmailEntry.Text                     = profile.Email;
                    PhoneNumberEntry.Text               = profile.Telemovel;
                    VatNumberEntry.Text                 = profile.Contribuinte;
                    CheckBox_AcceptNotifications.IsChecked = profile.ACEITA_POLITICA_MARKETING;
                });
                return;
            }

            NameEntry.Text                      = profile.Nome;
            DatePicker.Date                     = profile.Dn.HasValue ? profile.Dn.Value.Date : DateTime.MinValue;
            EmailEntry.Text                     = profile.Email;
            PhoneNumberEntry.Text               = profile.Telemovel;
            VatNumberEntry.Text                 = profile.Contribuinte;
            CheckBox_AcceptNotifications.IsChecked = profile.ACEITA_POLITICA_MARKETING;
        }

        /// <summary>
        /// Returns false when nothing was loaded. The phone number and the consent checkbox are not
        /// compared. A date difference counts only when the picker is after DateLower, so an empty
        /// MinValue picker against a null Dn is not a change.
        /// </summary>
        bool CheckForProfileChanges()
        {
            return profile == null
                ? false
                : profile.Nome         != NameEntry.Text
                || profile.Email       != EmailEntry.Text
                || profile.Contribuinte != VatNumberEntry.Text
                || (profile.Dn != DatePicker.Date && DatePicker.Date > DatePicker.DateLower);
        }

        /// <summary>
        /// Checks run in the order name, email, phone, VAT and stop at the first failure with one
        /// popup. A null text skips its check. Examples: name "Ana2" or "" fails; VAT "12345678"
        /// (eight characters) or "12345678A" fails, while "123456789" passes. The phone is checked
        /// as the masked text.
        /// </summary>
        bool ValidateProfileInfo()
        {
            try
            {
                //  Validate name
                if (NameEntry.Text != null &&
                   (NameEntry.Text.Any(char.IsDigit) || NameEntry.Text.Length == 0))
                {
                    //  Show error
                    this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_InvalidName, AppResources.General_Ok));
                    // Any exception thrown by a validator is turned into the generic save-error
                    // popup and a false result, not a crash.
                    return false;
                }

                //  Validate email
                if (EmailEntry.Text != null && !Utils.IsValidEmail(EmailEntry.Text))
                {
                    //  Show error
                    this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_InvalidEmail, AppResources.General_Ok));
                    return false;
                }

                //  Validate phone number
                if (PhoneNumberEntry.Text != null && !UnifiedUtils.ValidatePortuguesePhoneNumber(PhoneNumberEntry.Text))
                {
                    //  Show error
                    this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_InvalidPhoneNumber, AppResources.General_Ok));
                    return false;
                }

                //  Validate VAT Number
                if (VatNumberEntry.Text != null &&
                    (VatNumberEntry.Text.Length != 9 || !VatNumberEntry.Text.All(char.IsDigit)))
                {
                    //  Show error
                    this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_InvalidVatNumber, AppResources.General_Ok));
                    return false;
                }
            }
            catch {
                //  Show error
                this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_SaveDataError, AppResources.General_Ok));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// result is bool? because UpdateCardInfo is reached through ?. and gives null when
        /// LoyaltyManager is missing. GetValueOrDefault maps that null to false, as it does when
        /// validation fails or an exception is caught.
        /// </summary>
        async Task<bool> SaveProfileChanges()
        {
            bool? result = false;

            if (ValidateProfileInfo())
            {
                try
                {
                    // The loaded profile object is changed in place before the update call, so
                    // after a failed update the field already holds the edited values. The phone
                    // number is not copied back.
                    profile.Nome                            = NameEntry.Text;
                    profile.Email                           = EmailEntry.Text;
                    profile.Contribuinte                    = VatNumberEntry.Text;
                    // The single checkbox drives all five marketing consent flags, and every save
                    // sets APLICAR_RGPD to true.
                    profile.ACEITA_POLITICA_MARKETING       = CheckBox_AcceptNotifications.IsChecked;
                    profile.ACEITA_EMAIL_MARKETING          = CheckBox_AcceptNotifications.IsChecked;
                    profile.ACEITA_SMS_MARKETING            = CheckBox_AcceptNotifications.IsChecked;
                    profile.ACEITA_TELEFONE_MARKETING       = CheckBox_AcceptNotifications.IsChecked;
                    profile.ACEITA_POSTAL_MARKETING         = CheckBox_AcceptNotifications.IsChecked;
                    profile.APLICAR_RGPD                    = true;

                    // The birth date is written only when the picker is at or above DateLower.
                    // Otherwise the previous Dn is kept.
                    if (DatePicker.Date >= DatePicker.DateLower)
                    {
                        profile.Dn = DatePicker.Date;
                    }

                    await Task.Run(() =>
                    {
                        result = ApplicationManager.Instance.LoyaltyManager?.UpdateCardInfo(profile);
                    });
                }
                catch {
                    //  Show error
                    this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Alert_PersonalData_SaveDataError, AppResources.General_Ok));
                }
            }

            // The overlay is lifted on every path, including a validation failure, so the user can
            // correct the fields and retry.
            this.Dispatcher.Dispatch(TurnOffLoadingOverlay);

            return result.GetValueOrDefault();
        }

        async Task ForgetAccountAsync()
        {
            //  Show popup
            var popup = new ChoicePopUp(AppResources.Alert_AccountDelete_Title, AppResources.Alert_AccountDelete_Message);
            // ShowPopupAsync returns an object. Only a boxed true counts as confirmation, so a
            // dismissed popup or "no" both keep the account.
            var result = await this.ShowPopupAsync(popup);

            //  Check return of popup: only a "yes" deletes; a dismissed popup (no bool) keeps the account
            if (result is not true)
            {
                // The click handler already disabled the controls, so lifting the overlay here
                // also re-enables them.
                this.Dispatcher.Dispatch(TurnOffLoadingOverlay);
                return;
            }

            //  Show loading screen
            this.Dispatcher.Dispatch(EnableLoadingOverlay);

            //  Delete account
            bool isSuccess = false;

            await Task.Run(() =>
            {
                // ForgetClient runs on a pool thread. The captured isSuccess is read only after
                // the await completes.
                isSuccess = ApplicationManager.Instance.ForgetClient();
            });

            //  Check for success
            if(!isSuccess)
            {
                //  Show error
                this.ShowPopup(new AlertPopUp(AppResources.Alert_PersonalData, AppResources.Alert_AccountDelete_ErrorMessage, AppResources.General_Ok));

                //  Hide loading screen
                this.Dispatcher.Dispatch(TurnOffLoadingOverlay);
            }
            else
            {
                //  Logout
                ApplicationManager.Instance.UserLogout();

                //  Show success
                this.ShowPopup(new AlertPopUp(AppResources.Alert_PersonalData, AppResources.Alert_AccountDelete_Success, AppResources.General_Ok));

                //  Hide loading screen
                this.Dispatcher.Dispatch(TurnOffLoadingOverlay);

                //  Navigate back to login
                await Utils.NavigateToPage("LoginSignUpPage", isReplace: false);
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        // Loading overlay
        //
        ///////////////////////////////////////////////////////////////////////////
        void EnableLoadingOverlay()
        {
            // Shows the spinner and disables input so a second tap cannot start another load, save
            // or delete while one is running.
            Loading_Border.IsVisible    = true;
            Loading.IsRunning           = true;

            DisableControls();
        }


        void TurnOffLoadingOverlay()
        {
            Loading_Border.IsVisible    = false;
            Loading.IsRunning           = false;

            // EnableControls leaves PhoneNumberEntry disabled, so after any overlay cycle the
            // phone number is shown but cannot be edited.
            EnableControls();
        }

        void DisableControls()
        {
            // The delete button and the consent checkbox are not touched here, so they stay usable
            // while the overlay is visible.
            Back_Arrow.IsEnabled                = false;
            SavePersonalData_Button.IsEnabled   = false;
            DatePicker.IsEnabled                = false;

            NameEntry.IsEnabled                 = false;
            EmailEntry.IsEnabled                = false;
            PhoneNumberEntry.IsEnabled          = false;
            VatNumberEntry.IsEnabled            = false;
        }

        void EnableControls()
        {
            Back_Arrow.IsEnabled                = true;
            SavePersonalData_Button.IsEnabled   = true;
            DatePicker.IsEnabled                = true; 
            
            NameEntry.IsEnabled                 = true;
            EmailEntry.IsEnabled                = true;
            PhoneNumberEntry.IsEnabled          = false;
            VatNumberEntry.IsEnabled            = true;
        }

        /// <summary>
        /// Walks nested layouts recursively and disables only Button and Entry children. Other
        /// controls, such as the DatePicker, keep their state.
        /// </summary>
        void DisableAllControls(Microsoft.Maui.Controls.Layout parent)
        {
            foreach (var child in parent.Children)
            {
                if (child is Microsoft.Maui.Controls.Button button)
                {
                    button.IsEnabled = false;
                    continue;
                }
                if (child is Microsoft.Maui.Controls.Entry entry)
                {
                    entry.IsEnabled = false;
                    continue;
                }

                if (child is Microsoft.Maui.Controls.Layout layout)
                {
                    DisableAllControls(layout);
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        // Constructor
        //
        ///////////////////////////////////////////////////////////////////////////
        public ProfilePersonalDataPage()
        {
            // InitializeComponent must run first because every named control used below is created
            // by it.
            InitializeComponent();

            //  Initialize datepicker
            DatePicker.Date = DateTime.MinValue;
            // Setting MinValue marks the picker as empty, and UpdatePlaceholder is called after
            // that so its placeholder reflects the empty date.
            DatePicker.UpdatePlaceholder();
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        // Events
        //
        ///////////////////////////////////////////////////////////////////////////
        private async void ContentPage_Loaded(object sender, EventArgs e)
        {
            // The overlay is shown before loading. LoadProfileAsync lifts it on both the success
            // path and the error path.
            EnableLoadingOverlay();

            await LoadProfileAsync();

            //  Add mask behavior
            PhoneNumberEntry.Behaviors.Add(new CommunityToolkit.Maui.Behaviors.MaskedBehavior
            {
                Mask = "XXX XXX XXX"
            });
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //  Across platform .. let text cursor return to position
            (sender as Entry).CursorPosition = (sender as Entry).Text.Length;
        }

        private async void BackArrow_Clicked(object sender, EventArgs e)
        {
            // Disables input so repeated taps cannot queue several back navigations. The page is
            // leaving, so nothing re-enables it.
            DisableControls();

            await Utils.NavigateToPage("..", isReplace: false);            
        }

        private void Male_Button_Clicked(object sender, EventArgs e)
        {

        }

        private void Female_Button_Clicked(object sender, EventArgs e)
        {

        }

        private async void SavePersonalData_Button_Clicked(object sender, EventArgs e)
        {
            EnableLoadingOverlay();

            // On false, SaveProfileChanges has already lifted the overlay, and the page stays open
            // with the edited values.
            if(await SaveProfileChanges())
            {
                await this.ShowPopupAsync(new AlertPopUp(AppResources.Alert_PersonalData, AppResources.Alert_PersonalData_SaveChangesOk, AppResources.General_Ok));

                // The overlay is shown again after the success popup closes, to block input while
                // navigating back.
                EnableLoadingOverlay();

                await Utils.NavigateToPage("..", isReplace: false);
            }
        }

        private async void DeleteAccount_Button_Clicked(object sender, EventArgs e)
        {
            // Controls are disabled before the confirmation popup. ForgetAccountAsync re-enables
            // them on every outcome.
            DisableControls();

            await ForgetAccountAsync();
        }
    }
}
