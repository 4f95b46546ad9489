/*
 * Builds the order summary page's visual tree in code: a three-row root grid with a black header,
 * a scrolling item list with bound price rows and a finalize button, and a five-column bottom
 * menu. Labels, visibility and the button's enabled state bind by property name to the page's
 * binding context, and clicks and taps go to the page's event handlers. Styles and colors are
 * looked up through FindStaticResource. The named fields stay null until InitializeComponent runs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelsaRio.Resources.Localization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Order;

public partial class OrderSummaryPage : ContentPage, INotifyPropertyChanged
{
    /// <summary>
    /// Loading (ZIndex 11) draws above Loading_Border (ZIndex 10), a half-transparent black layer,
    /// and both span all three root rows, so together they cover the header, content and menu.
    /// </summary>
    private ActivityIndicator Loading;
    private Border Loading_Border;
    private Button Back_Arrow;
    private CollectionView OrderSummary_CollectionView;
    private Button FinalizeOrder_Button;
    private Grid MenuButton_Home;
    private Grid MenuButton_Order;
    private Grid MenuButton_Card;
    private Grid MenuButton_Coupons;
    private Grid MenuButton_Profile;

    private void InitializeComponent()
    {
        Shell.SetNavBarIsVisible(this, false);
        Background = Brush.White;
        Unloaded += ContentPage_Unloaded;
        HideSoftInputOnTapped = true;
        Loaded += ContentPage_Loaded;
        NavigatedFrom += ContentPage_NavigatedFrom;
        Title = "OrderSummaryPage";

        var root = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(60)))
        };

        // Loading overlay
        Loading = new ActivityIndicator
        {
            IsRunning = false,
            ZIndex = 11,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Scale = 2
        };
        Loading.SetValue(ActivityIndicator.ColorProperty, FindStaticResource("MainYellow"));
        Grid.SetRowSpan(Loading, 3);
        root.Children.Add(Loading);

        Loading_Border = new Border
        {
            ZIndex = 10,
            IsVisible = false,
            BackgroundColor = new Color(0f, 0f, 0f, 0.5019608f),
            Margin = new Thickness(-10),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetRowSpan(Loading_Border, 3);
        root.Children.Add(Loading_Border);

        // Header
        var header = new Grid
        {
            BackgroundColor = Colors.Black,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)))
        };
        Grid.SetRow(header, 0);

        Back_Arrow = new Button
        {
            Background = Brush.Transparent,
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetColumn(Back_Arrow, 0);
        Back_Arrow.Clicked += BackArrow_Clicked;
        header.Children.Add(Back_Arrow);

        var backIconGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetColumn(backIconGrid, 0);
        var backIcon = new Image
        {
            Source = ImageSource.FromFile("white_back.png"),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Aspect = Aspect.AspectFit
        };
        Grid.SetRow(backIcon, 1);
        Grid.SetColumn(backIcon, 1);
        backIconGrid.Children.Add(backIcon);
        header.Children.Add(backIconGrid);

        var pageTitle = new Label
        {
            Text = AppResources.Menu_Order,
            Style = (Style)FindStaticResource("RobotoPageTitle"),
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(pageTitle, 1);
        header.Children.Add(pageTitle);
        root.Children.Add(header);

        // Content
        var content = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(0.25, GridUnitType.Star)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetRow(content, 1);

        var restaurantGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star))
        };

        var restaurantBorder = new Border
        {
            Margin = new Thickness(-10, 0),
            Stroke = Brush.Transparent
        };
        restaurantBorder.SetValue(VisualElement.BackgroundProperty, FindStaticResource("MainYellow"));

        var restaurantStack = new HorizontalStackLayout
        {
            Margin = new Thickness(20, 0, 0, 0)
        };

        var restaurantCity = new Label
        {
            TextColor = Colors.White,
            Style = (Style)FindStaticResource("RobotoMicro"),
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
            ZIndex = 2
        };
        restaurantCity.SetBinding(Label.TextProperty, "RestaurantCity");
        restaurantStack.Children.Add(restaurantCity);

        var restaurantAddress = new Label
        {
            Margin = new Thickness(10, 0, 0, 0),
            TextColor = Colors.White,
            Style = (Style)FindStaticResource("RobotoMicro"),
            VerticalOptions = LayoutOptions.Center
        };
        restaurantAddress.SetBinding(Label.TextProperty, "RestaurantAddress");
        restaurantStack.Children.Add(restaurantAddress);

        restaurantBorder.Content = restaurantStack;
        restaurantGrid.Children.Add(restaurantBorder);

        var summaryHeaderBorder = new Border
        {
            Margin = new Thickness(-10, -5, -10, 0),
            Stroke = Brush.Transparent
        };
        summaryHeaderBorder.SetValue(VisualElement.BackgroundProperty, FindStaticResource("LightGrayHeader"));
        Grid.SetRow(summaryHeaderBorder, 1);

        var summaryHeader = new Label
        {
            Text = AppResources.OrderSummaryPage_OrderSummary,
            FontAttributes = FontAttributes.Bold,
            Style = (Style)FindStaticResource("RobotoMicro"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        summaryHeader.SetValue(Label.TextColorProperty, FindStaticResource("Black"));
        summaryHeaderBorder.Content = summaryHeader;
        restaurantGrid.Children.Add(summaryHeaderBorder);
        content.Children.Add(restaurantGrid);

        var orderGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(0.3, GridUnitType.Star)))
        };
        Grid.SetRowSpan(orderGrid, 2);
        Grid.SetRow(orderGrid, 1);

        var itemsGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            VerticalOptions = LayoutOptions.Fill,
            Margin = new Thickness(0, 15, 0, 0)
        };
        Grid.SetRowSpan(itemsGrid, 2);

        var itemsScroll = new ScrollView
        {
            VerticalOptions = LayoutOptions.Fill
        };

        OrderSummary_CollectionView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical),
            ItemTemplate = CreateOrderItemTemplate()
        };
        itemsScroll.Content = OrderSummary_CollectionView;
        itemsGrid.Children.Add(itemsScroll);

        var pricesStack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetRow(pricesStack, 1);

        // Subtotal
        var subtotalGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Start,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        subtotalGrid.SetBinding(VisualElement.IsVisibleProperty, "TotalPriceInformationVisibility");
        subtotalGrid.Children.Add(CreatePriceCaption(AppResources.OrderSummary_Subtotal));
        subtotalGrid.Children.Add(CreatePriceValue("TotalCartPriceValueText"));
        pricesStack.Children.Add(subtotalGrid);

        // Card discount
        var cardDiscountGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        cardDiscountGrid.SetBinding(VisualElement.IsVisibleProperty, "TotalPriceInformationVisibility");
        cardDiscountGrid.Children.Add(CreatePriceCaption(AppResources.OrderSummary_CardDiscount));
        cardDiscountGrid.Children.Add(CreatePriceValue("CardDiscountValue"));
        pricesStack.Children.Add(cardDiscountGrid);

        // Delivery fee
        var deliveryFeeGrid = new Grid
        {
            IsVisible = false,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        deliveryFeeGrid.Children.Add(CreatePriceCaption(AppResources.OrderSummary_DeliveryFee));
        deliveryFeeGrid.Children.Add(CreatePriceValue("DeliveryFeeValue"));
        pricesStack.Children.Add(deliveryFeeGrid);

        // Total
        var totalGrid = new Grid
        {
            Margin = new Thickness(15, 0),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        Grid.SetRow(totalGrid, 1);

        var totalCaption = new Label
        {
            Text = AppResources.OrderSummaryPage_Total,
            Style = (Style)FindStaticResource("RobotoSmall"),
            HorizontalOptions = LayoutOptions.Start,
            TextTransform = TextTransform.Uppercase,
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(5)
        };
        totalGrid.Children.Add(totalCaption);

        var totalValue = new Label
        {
            Style = (Style)FindStaticResource("RobotoSmall"),
            HorizontalOptions = LayoutOptions.End,
            TextTransform = TextTransform.Uppercase,
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(5)
        };
        totalValue.SetBinding(Label.TextProperty, "TotalPriceValue");
        Grid.SetColumn(totalValue, 1);
        totalGrid.Children.Add(totalValue);

        pricesStack.Children.Add(totalGrid);
        itemsGrid.Children.Add(pricesStack);
        orderGrid.Children.Add(itemsGrid);

        // Finalize order
        var finalizeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(4, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)),
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 10)
        };
        Grid.SetRow(finalizeGrid, 2);

        FinalizeOrder_Button = new Button
        {
            Style = (Style)FindStaticResource("MainButtonStyle"),
            VerticalOptions = LayoutOptions.Center,
            Text = AppResources.OrderMainPage_FinalizeOrder
        };
        Grid.SetRow(FinalizeOrder_Button, 2);
        Grid.SetColumn(FinalizeOrder_Button, 1);
        FinalizeOrder_Button.SetBinding(VisualElement.IsEnabledProperty, "FinalizeButtonIsEnabled");
        FinalizeOrder_Button.SetBinding(VisualElement.IsVisibleProperty, "FinalizeButtonIsVisible");
        FinalizeOrder_Button.Clicked += FinalizeOrder_Button_Clicked;
        finalizeGrid.Children.Add(FinalizeOrder_Button);

        orderGrid.Children.Add(finalizeGrid);
        content.Children.Add(orderGrid);
        root.Children.Add(content);

        // Bottom menu
        var menu = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        Grid.SetRow(menu, 2);
        menu.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MainYellow"));

        MenuButton_Home = CreateMenuButton(0, "menu_home.png", AppResources.Menu_Home);
        var homeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        homeTap.Tapped += Home_Tapped;
        MenuButton_Home.GestureRecognizers.Add(homeTap);
        menu.Children.Add(MenuButton_Home);

        MenuButton_Order = CreateMenuButton(1, "menu_order.png", AppResources.Menu_Order);
        MenuButton_Order.Background = Brush.Black;
        menu.Children.Add(MenuButton_Order);

        MenuButton_Card = CreateMenuButton(2, "menu_card.png", AppResources.Menu_Card);
        var cardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        cardTap.Tapped += Card_Tapped;
        MenuButton_Card.GestureRecognizers.Add(cardTap);
        menu.Children.Add(MenuButton_Card);

        MenuButton_Coupons = CreateMenuButton(3, "menu_challenge.png", AppResources.Menu_Challenge);
        var couponTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        couponTap.Tapped += Coupon_Tapped;
        MenuButton_Coupons.GestureRecognizers.Add(couponTap);
        menu.Children.Add(MenuButton_Coupons);

        MenuButton_Profile = CreateMenuButton(4, "menu_profile.png", AppResources.Menu_profile);
        var profileTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        profileTap.Tapped += Profile_Tapped;
        MenuButton_Profile.GestureRecognizers.Add(profileTap);
        menu.Children.Add(MenuButton_Profile);

        root.Children.Add(menu);

        Content = root;
    }

    private Label CreatePriceCaption(string text)
    {
        var caption = new Label
        {
            Text = text,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(30, 5, 0, 0),
            Style = (Style)FindStaticResource("RobotoMicro")
        };
        caption.SetValue(Label.TextColorProperty, FindStaticResource("LightGrayText"));
        return caption;
    }

    private Label CreatePriceValue(string bindingPath)
    {
        var value = new Label
        {
            Style = (Style)FindStaticResource("RobotoMicro"),
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 20, 0)
        };
        value.SetBinding(Label.TextProperty, bindingPath);
        value.SetValue(Label.TextColorProperty, FindStaticResource("LightGrayText"));
        Grid.SetColumn(value, 1);
        return value;
    }

    /// <summary>
    /// The image row gets 2.5 of 3.5 star units, about 71% of the cell height, and the label row
    /// gets the rest; column places the cell in one of the menu's five columns.
    /// </summary>
    private Grid CreateMenuButton(int column, string imageFile, string text)
    {
        var button = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetColumn(button, column);

        button.Children.Add(new Image
        {
            Source = ImageSource.FromFile(imageFile),
            Aspect = Aspect.AspectFit,
            Margin = new Thickness(7)
        });

        var label = new Label
        {
            Text = text,
            Style = (Style)FindStaticResource("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(label, 1);
        button.Children.Add(label);

        return button;
    }

    /// <summary>
    /// Page resources take priority over application resources for the same key, and null is
    /// returned when neither holds it.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
