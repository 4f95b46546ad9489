/*
 * Shows the menus and products of the restaurant in the static ChosenRestaurant, lets the user add
 * products to the shared cart in ApplicationManager.Instance.CurrentCart, and routes to other
 * pages. On Loaded it shows a loading overlay and fetches the store's menus. Selecting the menu
 * flagged IsSelected raises SelectionChanged, which loads that menu's products.
 * UpdateTotalPriceAndCart refreshes the total, the item count and the finalize state after
 * loading, on each Appearing and after each direct add. Leaving through the footer asks before a
 * non-empty cart is cleared, and the ProductPicked and FinalizeBusy flags block repeated
 * navigation.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using RestaurantApp;
using RestaurantApp.Model;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Order;

[QueryProperty(nameof(ChosenRestaurant), nameof(ChosenRestaurant))]
public partial class OrderMainPage : ContentPage, INotifyPropertyChanged
{
    private string _RestaurantCity = null;
    private string _RestaurantAddress = null;
    /// <summary>
    /// Backing field for FinalizeButtonIsEnabled; writing it directly raises no change
    /// notification.
    /// </summary>
    public bool _FinalizeButtonIsEnabled = false;
    public string _CartItemsCount = null;
    public string _TotalPriceValueText = null;

    public List<MenuDataTemplate> MenusList { get; set; }
    /// <summary>
    /// Filled by the QueryProperty attribute when the page is navigated to, and read for StoreId,
    /// Address and City on load, so it must be set before Loaded fires; being static, it outlives
    /// any single page instance.
    /// </summary>
    public static StoreLocationDataTemplate ChosenRestaurant { get; set; }
    /// <summary>
    /// Set when a menu-type product opens OrderChosenMenuPage so that a second tap does not
    /// navigate again; cleared on every Appearing.
    /// </summary>
    public bool ProductPicked { get; set; } = false;
    /// <summary>
    /// Shared by both summary buttons so that only one navigation to OrderSummaryPage starts;
    /// cleared on Appearing, except on the first one.
    /// </summary>
    public bool FinalizeBusy { get; set; } = false;
    public string RestaurantCity
    {
        get { return _RestaurantCity; }
        set
        {
            _RestaurantCity = value;
            OnPropertyChanged(nameof(RestaurantCity));
        }
    }
    public string RestaurantAddress
    {
        get { return _RestaurantAddress; }
        set
        {
            _RestaurantAddress = value;
            OnPropertyChanged(nameof(RestaurantAddress));
        }
    }
    /// <summary>
    /// Raises PropertyChanged only when the value actually changes.
    /// </summary>
    public bool FinalizeButtonIsEnabled
    {
        get { return _FinalizeButtonIsEnabled; }
        set
        {
            if (_FinalizeButtonIsEnabled != value)
            {
                _FinalizeButtonIsEnabled = value;
                OnPropertyChanged(nameof(FinalizeButtonIsEnabled));
            }
        }
    }
    /// <summary>
    /// Computed on each read with no backing field; it is false when there is no cart, when the
    /// cart's store is not open, or when Application_Disable_Request is set.
    /// </summary>
    public bool FinalizeButtonIsVisible
    {
        get
        {
            var IsOpen = ApplicationManager.Instance.CurrentCart?.Store.isOpen ?? false;
            return (!ApplicationManager.Application_Disable_Request && IsOpen);
        }
    }
    public string CartItemsCount
    {
        get { return _CartItemsCount; }
        set
        {
            _CartItemsCount = value;
            OnPropertyChanged(nameof(CartItemsCount));
        }
    }
    public string TotalPriceValueText
    {
        get { return _TotalPriceValueText; }
        set
        {
            _TotalPriceValueText = value;
            OnPropertyChanged(nameof(TotalPriceValueText));
        }
    }
    /// <summary>
    /// Lets Appearing tell the first appearance apart from a return to this page.
    /// </summary>
    public bool FirstLoad { get; set; } = true;

    public OrderMainPage()
    {
        InitializeComponent();
        // The XAML bindings resolve against this page's own properties.
        BindingContext = this;
        // The category tabs and product rows are built in code, by MenuCategoryTemplate and LoadProductItemTemplate.
        MenusHeader_CollectionView.ItemTemplate = new DataTemplate(new MenuCategoryTemplate().LoadDataTemplate);
        MenuProducts_CollectionView.ItemTemplate = new DataTemplate(LoadProductItemTemplate);
    }

    #region Property Management
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    /// <summary>
    /// Yields first, so the caller finishes before these two notifications are raised; this
    /// re-raises FinalizeButtonIsEnabled even when its setter skipped the notification because the
    /// value was unchanged.
    /// </summary>
    private async void NotifyPropertiesChanged()
    {
        await Task.Yield();
        this.OnPropertyChanged(nameof(FinalizeButtonIsEnabled));
        this.OnPropertyChanged(nameof(TotalPriceValueText));
    }
    #endregion
   
    #region UI Utilities
    /// <summary>
    /// Pairs with TurnOffLoadingOverlay: the overlay also disables the back arrow and every footer
    /// button until it is turned off.
    /// </summary>
    private void EnableLoadingOverlay()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
        DisableControls();
    }
    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
        EnableControls();
    }
    private void DisableControls()
    {
        Back_Arrow.IsEnabled = false;
        MenuButton_Home.IsEnabled = false;
        MenuButton_Order.IsEnabled = false;
        MenuButton_Card.IsEnabled = false;
        MenuButton_Profile.IsEnabled = false;
        MenuButton_Coupons.IsEnabled = false;
    }
    private void EnableControls()
    {
        Back_Arrow.IsEnabled = true;
        MenuButton_Home.IsEnabled = true;
        MenuButton_Order.IsEnabled = true;
        MenuButton_Card.IsEnabled = true;
        MenuButton_Profile.IsEnabled = true;
        MenuButton_Coupons.IsEnabled = true;
    }
    /// <summary>
    /// Setting the header source and then SelectedItem in ApplyMenus raises SelectionChanged, which
    /// starts LoadProducts. The 500 ms delay keeps the overlay up briefly before it is hidden.
    /// </summary>
    private async Task LoadMenus()
    {
        this.Dispatcher.Dispatch(() => EnableLoadingOverlay());

        MenusList = await MenuDataTemplate.GetStoreMenus(ChosenRestaurant.StoreId);
        MenusHeader_CollectionView.ItemsSource = MenusList;

        ApplyMenus();

        await Task.Delay(500);
        this.Dispatcher.Dispatch(() => TurnOffLoadingOverlay());
    }
    /// <summary>
    /// Runs the same three assignments either directly or through the dispatcher when called off
    /// the UI thread; in the dispatched case, this method returns before they run.
    /// </summary>
    private void ApplyMenus()
    {
        if (this.Dispatcher.IsDispatchRequired)
        {
            this.Dispatcher.Dispatch(() =>
            {
                RestaurantAddress = ChosenRestaurant.Address;
                RestaurantCity = ChosenRestaurant.City;
                MenusHeader_CollectionView.SelectedItem = MenusList.FirstOrDefault(x => x.IsSelected == true);
                return;
            });
        }
        else
        {
            RestaurantAddress = ChosenRestaurant.Address;
            RestaurantCity = ChosenRestaurant.City;
            MenusHeader_CollectionView.SelectedItem = MenusList.FirstOrDefault(x => x.IsSelected == true);
        }
    }
    /// <summary>
    /// The overlay is switched on by the caller, the selection handler, and is switched off here
    /// after a 500 ms delay.
    /// </summary>
    private async Task LoadProducts(SectionProductFamilyObject productFamily)
    {
        var products = await MenuProductDataTemplate.GetProductsForFamily(productFamily);
        ApplyProducts(products);

        await Task.Delay(500);
        this.Dispatcher.Dispatch(() => TurnOffLoadingOverlay());
    }
    /// <summary>
    /// ToList hands the CollectionView a materialized list instead of a lazy sequence.
    /// </summary>
    private void ApplyProducts(IEnumerable<MenuProductDataTemplate> items)
    {
        if (this.Dispatcher.IsDispatchRequired)
        {
            this.Dispatcher.Dispatch(() =>
            {
                MenuProducts_CollectionView.ItemsSource = items.ToList();
                return;
            });
        }
        else
        {
            MenuProducts_CollectionView.ItemsSource = items.ToList();
        }
    }
    /// <summary>
    /// The total is formatted with the pt-PT culture. Finalize is enabled only when at least one
    /// cart line has no ParentId, so a cart holding only lines that have a parent keeps the button
    /// disabled. It also hides the overlay, which is why Loaded calls it after LoadMenus.
    /// </summary>
    private async void UpdateTotalPriceAndCart()
    {
        TotalPriceValueText = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.Total, "pt-PT", false);
        CartItemsCount = Convert.ToInt32(ApplicationManager.Instance.CurrentCart.Count).ToString();
        FinalizeButtonIsEnabled = ApplicationManager.Instance.CurrentCart.Lines.Where(query => !query.ParentId.HasValue).Any();
        NotifyPropertiesChanged();

        this.Dispatcher.Dispatch(() => TurnOffLoadingOverlay());
    }
    /// <summary>
    /// With an empty cart it returns true without asking. Otherwise it returns true only when the
    /// popup result is the bool true, and in that case it clears the cart first. A false answer or
    /// a non-bool result, such as a dismissed popup, returns false.
    /// </summary>
    private async Task<bool> AbandonCartQuestion()
    {
        if (ApplicationManager.Instance.CurrentCart.Count >= 1)
        {
            var Prompt = new ChoicePopUp("", AppResources.OrderMainPage_Cancel);
            var Result = await this.ShowPopupAsync(Prompt);
            if (Result is bool AgreedToCancel)
            {
                if (AgreedToCancel)
                {
                    ApplicationManager.Instance.CurrentCart.Clean();
                    return true;
                }
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// Two pulses, each 100 ms to 0.2 opacity and 1.2 scale and 100 ms back, run for about 400 ms
    /// in total.
    /// </summary>
    private async Task AnimateProductAdded()
    {
        await Task.WhenAll(CartIconLayout.FadeTo(0.2, 100), CartIconLayout.ScaleTo(1.2, 100));
        await Task.WhenAll(CartIconLayout.FadeTo(1, 100), CartIconLayout.ScaleTo(1, 100));
        await Task.WhenAll(CartIconLayout.FadeTo(0.2, 100), CartIconLayout.ScaleTo(1.2, 100));
        await Task.WhenAll(CartIconLayout.FadeTo(1, 100), CartIconLayout.ScaleTo(1, 100));
    }
    #endregion

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        EnableLoadingOverlay();

        await LoadMenus();
        UpdateTotalPriceAndCart();
    }
    /// <summary>
    /// Runs on every appearance, including a return from OrderChosenMenuPage, whose static
    /// ProductAdded flag triggers the cart animation once and is then reset here.
    /// </summary>
    private async void ContentPage_Appearing(object sender, EventArgs e)
    {
        UpdateTotalPriceAndCart();
        ProductPicked = false;
        if(OrderChosenMenuPage.ProductAdded)
        {
            await AnimateProductAdded();
            OrderChosenMenuPage.ProductAdded = false;
        }
        if (!FirstLoad)
        {
            FinalizeBusy = false;
        }
        FirstLoad = false;
    }
    /// <summary>
    /// The selected header item is cast to MenuDataTemplate, and its Menu is the product family
    /// loaded into the product list.
    /// </summary>
    private async void MenusHeader_CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.Dispatcher.Dispatch(() => EnableLoadingOverlay());        
        var SelectedMenu = MenusHeader_CollectionView.SelectedItem as MenuDataTemplate;
        await LoadProducts(SelectedMenu.Menu);
    }
    /// <summary>
    /// Asks the same question as AbandonCartQuestion, but returns to OrdersMapPage. On a refusal or
    /// a non-bool result, the controls are re-enabled and the user stays on this page.
    /// </summary>
    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() => DisableControls());
        if (ApplicationManager.Instance.CurrentCart.Count >= 1)
        {
            var Prompt = new ChoicePopUp("", AppResources.OrderMainPage_Cancel);
            var Result = await this.ShowPopupAsync(Prompt);
            if (Result is bool AgreedToCancel)
            {
                if (AgreedToCancel)
                {
                    this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
                    ApplicationManager.Instance.CurrentCart.Clean();
                    await Utils.NavigateToPage("OrdersMapPage");
                    return;
                }
                else
                {
                    this.Dispatcher.Dispatch(() => EnableControls());
                }
            }
            else
            {
                this.Dispatcher.Dispatch(() => EnableControls());
            }
        }
        else
        {
            this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
            await Utils.NavigateToPage("OrdersMapPage");
        }
    }
    /// <summary>
    /// The tapped Grid's BindingContext is the product row, whose name, image and translated
    /// description fill the info popup.
    /// </summary>
    private void ProductInfo_Tapped(object sender, TappedEventArgs e)
    {
        if (!(sender is Grid SelectedGrid)) { return; }
        if (!(SelectedGrid.BindingContext is MenuProductDataTemplate Product)) { return; }

        var infoPopup = new MenuInfoPopUp(Product.Name, Product.ImagePath, Product.Product.productTranslation.Description, AppResources.General_Ok);
        this.ShowPopup(infoPopup);
    }
    /// <summary>
    /// Menu-type products open OrderChosenMenuPage with the SectionProductObject as the
    /// ChosenProductObject parameter; any other product is added straight to the cart.
    /// </summary>
    private async void Product_Button_Clicked(object sender, EventArgs e)
    {
        if (!(sender is ImageButton SelectedButton)) { return; }
        if (!(SelectedButton.BindingContext is MenuProductDataTemplate Product)) { return; }
        if (Product.TagObject == null) { return; }
        if (!(Product.TagObject is SectionProductObject SectionProduct)) { return; }

        if (SectionProduct.IsMenu)
        {
            DisableControls();
            // A repeated tap after navigation has started returns here with the controls already
            // disabled.
            if (ProductPicked) { return; }
            ProductPicked = true;
            var navigationParameters = new Dictionary<string, object>
            {
                {"ChosenProductObject", SectionProduct }
            };
            await Utils.NavigateToPage("OrderChosenMenuPage", navigationParameters);
        }
        else
        {
            // The disable-request and closed-store checks guard only direct adds; menu-type
            // products skip them.
            if (ApplicationManager.Application_Disable_Request)
            {
                await this.ShowPopupAsync(new AlertPopUp(AppResources.Alert_Title, "Pedimos desculpa.\nMas os pedidos na aplicação\nestão temporariamente inativos.", AppResources.General_Ok));
                this.Dispatcher.Dispatch(() => EnableControls());
                return;
            }
            if (OrdersMapPage.StoreClosed)
            {
                await this.ShowPopupAsync(new AlertPopUp(AppResources.Alert_Title, AppResources.Alert_ClosedRestaurant, AppResources.General_Ok));
                this.Dispatcher.Dispatch(() => EnableControls());
                return;
            }
            // Clearing the selection lets the same row be chosen again.
            MenuProducts_CollectionView.SelectedItem = null;
            // Adds one unit of the product, then refreshes the totals and plays the cart
            // animation.
            ApplicationManager.Instance.CurrentCart.Add(SectionProduct, 1.0m, null, null, false);
            UpdateTotalPriceAndCart();
            await AnimateProductAdded();
        }
    }
    /// <summary>
    /// Controls are disabled before the FinalizeBusy check, so a second tap changes nothing while
    /// the first navigation is pending.
    /// </summary>
    private async void FinalizeOrder_Button_Clicked(object sender, EventArgs e)
    {
        DisableControls();

        if (FinalizeBusy) { return; }
        this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
        FinalizeBusy = true;

        await Utils.NavigateToPage("OrderSummaryPage");
    }
    private async void Summary_Icon_Button_Clicked(object sender, EventArgs e)
    {
        DisableControls();

        if (FinalizeBusy) { return; }
        this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
        FinalizeBusy = true;

        await Utils.NavigateToPage("OrderSummaryPage");
    }
    /// <summary>
    /// All four footer handlers follow this pattern: if the cart may be abandoned, they show the
    /// overlay and navigate; otherwise they give the controls back.
    /// </summary>
    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        this.Dispatcher.Dispatch(() => DisableControls());

        if (await AbandonCartQuestion())
        {
            this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
            await Utils.NavigateToPage("HighlightsPage");
        }
        else
        {
            this.Dispatcher.Dispatch(() => EnableControls());
        }
    }
    /// <summary>
    /// Same flow as Home_Tapped, but the target is CardMainPage.
    /// </summary>
    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        this.Dispatcher.Dispatch(() => DisableControls());

        if (await AbandonCartQuestion())
        {
            this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
            await Utils.NavigateToPage("CardMainPage");
        }
        else
        {
            this.Dispatcher.Dispatch(() => EnableControls());
        }
    }
    /// <summary>
    /// Same flow as Home_Tapped, but the target is CouponsMainPage.
    /// </summary>
    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        this.Dispatcher.Dispatch(() => DisableControls());

        if (await AbandonCartQuestion())
        {
            this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
            await Utils.NavigateToPage("CouponsMainPage");
        }
        else
        {
            this.Dispatcher.Dispatch(() => EnableControls());
        }
    }
    /// <summary>
    /// Same flow as Home_Tapped, but the target is ProfileMainPage.
    /// </summary>
    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        this.Dispatcher.Dispatch(() => DisableControls());

        if (await AbandonCartQuestion())
        {
            this.Dispatcher.Dispatch(() => EnableLoadingOverlay());
            await Utils.NavigateToPage("ProfileMainPage");
        }
        else
        {
            this.Dispatcher.Dispatch(() => EnableControls());
        }
    }
}
