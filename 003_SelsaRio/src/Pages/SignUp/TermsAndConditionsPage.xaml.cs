/*
 * Fetches a content item by a fixed ID and shows its text as HTML in a web view, with a loading
 * overlay while it runs. The page's Loaded handler starts the load. The fetch runs on a background
 * thread, then the overlay is cleared and the result applied through the dispatcher. A missing
 * item raises an error popup instead.
 */
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using CommunityToolkit.Maui.Views;
using RestaurantApp;

namespace SelsaRio.Pages.SignUp
{
    public partial class TermsAndConditionsPage : ContentPage
    {
        private int TERMS_AND_CONDITIONS_ID = 200;
        public TermsAndConditionsPage()
        {
            InitializeComponent();
        }

        private async void LoadContentAsync()
        {
            Dispatcher.Dispatch(EnableLoadingOverlay);

            Cms? terms = null;
            // The lookup runs off the UI thread; terms is filled by the closure and read only
            // after the await completes.
            await Task.Run(() =>
            {
                terms = ApplicationManager.Instance.LoyaltyManager.GetCMSByID(TERMS_AND_CONDITIONS_ID);
            });

            Dispatcher.Dispatch(() => {
                TurnOffLoadingOverlay();
                // On null the web view keeps its previous source.
                if(terms == null)
                {
                    this.ShowPopup(new AlertPopUp(SelsaRio.Resources.Localization.AppResources.General_ErrorTitle,
                                    SelsaRio.Resources.Localization.AppResources.Alert_TermsAndConditions_Error, 
                                    SelsaRio.Resources.Localization.AppResources.General_Ok));
                    return;
                }

                // Texto is passed through unchanged as the page's HTML.
                WebViewContent.Source = new HtmlWebViewSource
                {
                    Html = terms.Texto
                };
            });
        }

        private void EnableLoadingOverlay()
        {
            Loading_Border.IsVisible = true;
            Loading.IsRunning = true;
            // Back navigation stays blocked until TurnOffLoadingOverlay runs.
            Back_Arrow_Button.IsEnabled = false;
        }

        private void TurnOffLoadingOverlay()
        {
            Loading_Border.IsVisible = false;
            Loading.IsRunning = false;
            Back_Arrow_Button.IsEnabled = true;
        }

        private void ContentPage_Loaded(object sender, EventArgs e)
        {
            LoadContentAsync();
        }

        private void BackArrow_Clicked(object sender, EventArgs e)
        {
            // Disabling first stops a second tap from starting another navigation.
            Back_Arrow_Button.IsEnabled = false;
            Core.Utils.NavigateToPage("..");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TurnOffLoadingOverlay();
        }
    }
}
