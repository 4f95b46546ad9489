/*
 * Shows the "our history" text on a profile page: when the page appears, it turns on a loading
 * overlay, fetches the first "Brands" CMS entry off the UI thread, and binds its text to
 * WebContent. The page is its own binding context, so setting WebContent updates the view through
 * OnPropertyChanged. The overlay and the control locks work as a pair: showing the overlay
 * disables the back arrow and menu buttons, and hiding it enables them again. Each navigation
 * handler locks the page before it awaits navigation.
 */
using SelsaRio.Core;
using RestaurantApp.Model;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Profile
{
    public partial class ProfileOurHistoryPage : ContentPage
    {
        private string _WebContent;

        public string WebContent
        {
            get => _WebContent;
            set
            {
                _WebContent = value;
                // This notification is what pushes new HTML to the bound view.
                OnPropertyChanged(nameof(WebContent));
            }
        }
        #region DataLoading Methods

        private async Task LoadOurHistory()
        {
            CmsBooking cms = null;
            await Task.Run(
                () =>
                {
                    // A null result from GetCms and an empty sequence both leave cms null, which
                    // sends the method down the empty-content branch.
                    cms = ApplicationManager.Instance.GetCms(1, "Brands")?.FirstOrDefault();
                });
            // A fixed one-second wait runs after every fetch, whether or not an entry was found.
            await Task.Delay(1000);
            // Clearing first drops text left from an earlier appearance before new content
            // arrives.
            WebContent = "";
            if (cms == null)
            {
                // Both branches end by hiding the overlay and re-enabling the controls.
                Dispatcher.Dispatch(() =>
                {
                    WebContent = "";
                    TurnOffLoadingOverlay();
                });
            }
            else
            {
                Dispatcher.Dispatch(() =>
                {
                    // The CMS text is passed through AddHtmlViewport before it is bound.
                    WebContent = UnifiedUtils.AddHtmlViewport(cms.Text);
                    TurnOffLoadingOverlay();
                });
            }
        }

        #endregion

        #region UI Control Methods

        //----Screen Controls ------

        private void EnableLoadingOverlay()
        {
            this.Loading_Border.IsVisible = true;
            this.Loading.IsRunning = true;
            DisableControls();
        }

        private void TurnOffLoadingOverlay()
        {
            this.Loading_Border.IsVisible = false;
            this.Loading.IsRunning = false;
            EnableControls();
        }

        private void DisableControls()
        {
            this.MenuButton_Home.IsEnabled = false;
            this.MenuButton_Order.IsEnabled = false;
            this.MenuButton_Card.IsEnabled = false;
            this.MenuButton_Coupons.IsEnabled = false;
            this.MenuButton_Profile.IsEnabled = false;

            this.Back_Arrow.IsEnabled = false;
        }

        private void EnableControls()
        {
            this.Back_Arrow.IsEnabled = true;

            this.MenuButton_Home.IsEnabled = true;
            this.MenuButton_Order.IsEnabled = true;
            this.MenuButton_Card.IsEnabled = true;
            this.MenuButton_Coupons.IsEnabled = true;
            this.MenuButton_Profile.IsEnabled = true;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The page is locked before the await, so its buttons cannot be tapped again while
        /// navigation is pending.
        /// </summary>
        private async void BackArrow_Clicked(object sender, EventArgs e)
        {
            EnableLoadingOverlay();
            DisableControls();
            await Core.Utils.NavigateToPage("..");
        }
        private async void Home_Tapped(object sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            DisableControls();
            await Core.Utils.NavigateToPage("HighlightsPage");
        }

        private async void Order_Tapped(object sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            DisableControls();
            await Core.Utils.NavigateToPage("OrdersMapPage");
        }

        private async void Card_Tapped(object sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            DisableControls();
            await Core.Utils.NavigateToPage("CardMainPage");
        }

        private async void Coupon_Tapped(object sender, TappedEventArgs e)
        {
            EnableLoadingOverlay();
            DisableControls();
            await Core.Utils.NavigateToPage("CouponsMainPage");
        }
        #endregion

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Shown through the dispatcher; the dispatch at the end of LoadOurHistory hides it.
            Dispatcher.Dispatch(EnableLoadingOverlay);
            await LoadOurHistory();
        }

        public ProfileOurHistoryPage()
        {
            InitializeComponent();
            // Bindings resolve against this page's own properties, such as WebContent.
            this.BindingContext = this;
        }
    }
}
