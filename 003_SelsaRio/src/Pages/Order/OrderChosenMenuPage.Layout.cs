/*
 * Builds the order page's visual tree in code. A root grid has a fixed 60-unit header, a
 * star-sized content area and a 60-unit bottom tab bar. A loading spinner, a dim layer and two
 * overlays are stacked over it by ZIndex. Text comes from bindings to the page's binding context,
 * styles and colors come from GetStaticResource, and the overlays and dim layer start with
 * IsVisible false.
 */
using SelsaRio.Resources.Localization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable {
    /// <summary>
    /// Loading and Loading_Border span all three root rows; ZIndex 11 versus 10 keeps the spinner
    /// drawn above the dim layer.
    /// </summary>
    private ActivityIndicator Loading;
    private Border Loading_Border;
    private Button Back_Arrow;
    private Button Summary_Icon_Button;
    private Border OkMarker;
    private Label TotalPrice_Label;
    private StackLayout MenuLevelProducts_CollectionView;
    private Grid MenuButton_Home;
    private Grid MenuButton_Order;
    private Grid MenuButton_Card;
    private Grid MenuButton_Coupons;
    private Grid MenuButton_Profile;
    /// <summary>
    /// Both overlays sit only in root row 1, so the header and tab bar stay usable; if both are
    /// visible, ZIndex 5 puts personalization on top.
    /// </summary>
    private Grid Ingredient_Customization_Overlay;
    private Label Label_ProductName;
    private Button Personalize_Product_Button;
    private Button Nutricional_Info_Button;
    private Button Dont_Customize_Button;
    private Grid Ingredient_Personalization_Overlay;
    private CollectionView IngredientPersonalization_Collection;
    private Button FinishIngredientPersonalization_Button;
    private Button CancelIngredientPersonalization_Button;

    private void InitializeComponent()
    {
        HideSoftInputOnTapped = true;
        Shell.SetNavBarIsVisible(this, false);
        Loaded += ContentPage_Loaded;
        Background = Brush.White;
        Title = "OrderChosenMenuPage";

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(60))
            }
        };

        // Loading indicator and dimming layer
        Loading = new ActivityIndicator
        {
            IsRunning = false,
            ZIndex = 11,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Scale = 2
        };
        Loading.SetValue(ActivityIndicator.ColorProperty, GetStaticResource("MainYellow"));
        Grid.SetRowSpan(Loading, 3);
        rootGrid.Children.Add(Loading);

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
        rootGrid.Children.Add(Loading_Border);

        // Header
        var headerGrid = new Grid
        {
            BackgroundColor = Colors.Black,
            HorizontalOptions = LayoutOptions.Fill,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star))
            }
        };
        Grid.SetRow(headerGrid, 0);

        Back_Arrow = new Button
        {
            Background = Brush.Transparent,
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetColumn(Back_Arrow, 0);
        Back_Arrow.Clicked += BackArrow_Clicked;
        headerGrid.Children.Add(Back_Arrow);

        var backImage = new Image
        {
            Source = ImageSource.FromFile("white_back.png"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit
        };
        Grid.SetColumn(backImage, 0);
        headerGrid.Children.Add(backImage);

        var titleLabel = new Label
        {
            Text = AppResources.Menu_Order,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(titleLabel, 1);
        titleLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoPageTitle"));
        headerGrid.Children.Add(titleLabel);

        Summary_Icon_Button = new Button
        {
            Background = Brush.Transparent,
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetColumn(Summary_Icon_Button, 2);
        Summary_Icon_Button.SetBinding(VisualElement.IsEnabledProperty, "FinalizeButtonIsEnabled");
        Summary_Icon_Button.Clicked += Summary_Icon_Button_Clicked;
        headerGrid.Children.Add(Summary_Icon_Button);

        var cartStack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(cartStack, 2);

        var cartIconGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(2, GridUnitType.Star))
            }
        };

        OkMarker = new Border
        {
            Background = Brush.White,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            ZIndex = 3,
            Margin = new Thickness(20, -5, 0, 0),
            WidthRequest = 20,
            HeightRequest = 20,
            Stroke = Brush.Transparent,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(50) }
        };
        var cartCountLabel = new Label
        {
            TextColor = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        cartCountLabel.SetBinding(Label.TextProperty, "CartItemsCount");
        cartCountLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMicro"));
        OkMarker.Content = cartCountLabel;
        cartIconGrid.Children.Add(OkMarker);

        var orderIconGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(3, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(3, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetRowSpan(orderIconGrid, 2);
        var orderIcon = new Image
        {
            Source = ImageSource.FromFile("order_icon.png"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            Aspect = Aspect.AspectFit
        };
        Grid.SetColumn(orderIcon, 1);
        Grid.SetRow(orderIcon, 1);
        orderIconGrid.Children.Add(orderIcon);
        cartIconGrid.Children.Add(orderIconGrid);
        cartStack.Children.Add(cartIconGrid);

        TotalPrice_Label = new Label
        {
            TextColor = Colors.White,
            TextTransform = TextTransform.Uppercase,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(TotalPrice_Label, 1);
        TotalPrice_Label.SetBinding(Label.TextProperty, "TotalPriceValueText");
        TotalPrice_Label.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMicro"));
        cartStack.Children.Add(TotalPrice_Label);
        headerGrid.Children.Add(cartStack);
        rootGrid.Children.Add(headerGrid);

        // Menu level content
        var contentGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(80)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(contentGrid, 1);

        var restaurantHeaderGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            }
        };

        var restaurantBorder = new Border
        {
            Margin = new Thickness(-10, 0),
            Stroke = Brush.Transparent
        };
        restaurantBorder.SetValue(VisualElement.BackgroundProperty, GetStaticResource("MainYellow"));
        var restaurantStack = new HorizontalStackLayout
        {
            Margin = new Thickness(20, 0, 0, 0)
        };
        var restaurantCityLabel = new Label
        {
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
            ZIndex = 2
        };
        restaurantCityLabel.SetBinding(Label.TextProperty, "RestaurantCity");
        restaurantCityLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMicro"));
        restaurantStack.Children.Add(restaurantCityLabel);
        var restaurantAddressLabel = new Label
        {
            Margin = new Thickness(10, 0, 0, 0),
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        restaurantAddressLabel.SetBinding(Label.TextProperty, "RestaurantAddress");
        restaurantAddressLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMicro"));
        restaurantStack.Children.Add(restaurantAddressLabel);
        restaurantBorder.Content = restaurantStack;
        restaurantHeaderGrid.Children.Add(restaurantBorder);

        var menuLevelBorder = new Border
        {
            Margin = new Thickness(-10, -5, -10, 0),
            Stroke = Brush.Transparent
        };
        menuLevelBorder.SetValue(VisualElement.BackgroundProperty, GetStaticResource("LightGrayHeader"));
        Grid.SetRow(menuLevelBorder, 1);
        var menuLevelTitleLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        menuLevelTitleLabel.SetBinding(Label.TextProperty, "MenuLevelTitle");
        menuLevelTitleLabel.SetValue(Label.TextColorProperty, GetStaticResource("Black"));
        menuLevelTitleLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMicro"));
        menuLevelBorder.Content = menuLevelTitleLabel;
        restaurantHeaderGrid.Children.Add(menuLevelBorder);
        contentGrid.Children.Add(restaurantHeaderGrid);

        var productsGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(productsGrid, 1);
        var productsScroll = new ScrollView
        {
            VerticalOptions = LayoutOptions.Fill
        };
        Grid.SetRow(productsScroll, 0);
        MenuLevelProducts_CollectionView = new StackLayout
        {
            Orientation = StackOrientation.Vertical
        };
        MenuLevelProducts_CollectionView.SetBinding(BindableLayout.ItemsSourceProperty, "CurrentProductsMenuList");
        BindableLayout.SetItemTemplate(MenuLevelProducts_CollectionView, new DataTemplate(CreateMenuLevelProductTemplate));
        productsScroll.Content = MenuLevelProducts_CollectionView;
        productsGrid.Children.Add(productsScroll);
        contentGrid.Children.Add(productsGrid);
        rootGrid.Children.Add(contentGrid);

        // Bottom menu
        var bottomMenuGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(bottomMenuGrid, 2);
        bottomMenuGrid.SetValue(VisualElement.BackgroundColorProperty, GetStaticResource("MainYellow"));

        MenuButton_Home = CreateMenuTab(0, "menu_home.png", AppResources.Menu_Home, Home_Tapped);
        bottomMenuGrid.Children.Add(MenuButton_Home);

        MenuButton_Order = CreateMenuTab(1, "menu_order.png", AppResources.Menu_Order, null);
        MenuButton_Order.Background = Brush.Black;
        bottomMenuGrid.Children.Add(MenuButton_Order);

        MenuButton_Card = CreateMenuTab(2, "menu_card.png", AppResources.Menu_Card, Card_Tapped);
        bottomMenuGrid.Children.Add(MenuButton_Card);

        MenuButton_Coupons = CreateMenuTab(3, "menu_challenge.png", AppResources.Menu_Challenge, Coupon_Tapped);
        bottomMenuGrid.Children.Add(MenuButton_Coupons);

        MenuButton_Profile = CreateMenuTab(4, "menu_profile.png", AppResources.Menu_profile, Profile_Tapped);
        bottomMenuGrid.Children.Add(MenuButton_Profile);
        rootGrid.Children.Add(bottomMenuGrid);

        // Product customization overlay
        Ingredient_Customization_Overlay = new Grid
        {
            BackgroundColor = Colors.White,
            ZIndex = 4,
            IsVisible = false,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(3, GridUnitType.Star)),
                new RowDefinition(new GridLength(2, GridUnitType.Star)),
                new RowDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        Grid.SetRow(Ingredient_Customization_Overlay, 1);

        var productInfoGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(3, GridUnitType.Star)),
                new RowDefinition(new GridLength(0.5, GridUnitType.Star))
            }
        };
        var productImage = new Image
        {
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit
        };
        productImage.SetBinding(Image.SourceProperty, "ChosenMenuImage");
        productInfoGrid.Children.Add(productImage);
        Label_ProductName = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold
        };
        Label_ProductName.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoMedium"));
        Grid.SetRow(Label_ProductName, 1);
        productInfoGrid.Children.Add(Label_ProductName);
        Ingredient_Customization_Overlay.Children.Add(productInfoGrid);

        var customizationButtonsGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(10)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(10)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(10))
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(6, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(customizationButtonsGrid, 1);

        Personalize_Product_Button = new Button
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
            Text = AppResources.IngredientCustomizationOverlay_Customize
        };
        Grid.SetRow(Personalize_Product_Button, 0);
        Grid.SetColumn(Personalize_Product_Button, 1);
        Personalize_Product_Button.SetValue(VisualElement.StyleProperty, GetStaticResource("MainButtonStyle"));
        Personalize_Product_Button.Clicked += Personalize_Product_Button_Clicked;
        customizationButtonsGrid.Children.Add(Personalize_Product_Button);

        Nutricional_Info_Button = new Button
        {
            VerticalOptions = LayoutOptions.Center,
            Text = AppResources.IngredientCustomizationOverlay_NutricionalInfo
        };
        Grid.SetColumn(Nutricional_Info_Button, 1);
        Grid.SetRow(Nutricional_Info_Button, 2);
        Nutricional_Info_Button.SetValue(VisualElement.StyleProperty, GetStaticResource("MainButtonStyleGreen"));
        Nutricional_Info_Button.Clicked += Nutricional_Info_Button_Clicked;
        customizationButtonsGrid.Children.Add(Nutricional_Info_Button);

        Dont_Customize_Button = new Button
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Text = AppResources.General_NoThankYou
        };
        Grid.SetColumn(Dont_Customize_Button, 1);
        Grid.SetRow(Dont_Customize_Button, 4);
        Dont_Customize_Button.SetValue(VisualElement.StyleProperty, GetStaticResource("MainButtonStyleBlack"));
        Dont_Customize_Button.Clicked += Dont_Customize_Button_Clicked;
        customizationButtonsGrid.Children.Add(Dont_Customize_Button);
        Ingredient_Customization_Overlay.Children.Add(customizationButtonsGrid);
        rootGrid.Children.Add(Ingredient_Customization_Overlay);

        // Ingredient personalization overlay
        Ingredient_Personalization_Overlay = new Grid
        {
            BackgroundColor = Colors.White,
            ZIndex = 5,
            IsVisible = false,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(Ingredient_Personalization_Overlay, 1);

        var personalizationImage = new Image
        {
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        personalizationImage.SetBinding(Image.SourceProperty, "ChosenMenuImage");
        Ingredient_Personalization_Overlay.Children.Add(personalizationImage);

        IngredientPersonalization_Collection = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ZIndex = 3,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 2,
                VerticalItemSpacing = 15
            },
            ItemTemplate = CreateIngredientItemTemplate()
        };
        Grid.SetRow(IngredientPersonalization_Collection, 1);
        Ingredient_Personalization_Overlay.Children.Add(IngredientPersonalization_Collection);

        var personalizationButtonsGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(2, GridUnitType.Star)),
                new RowDefinition(new GridLength(0.5, GridUnitType.Star)),
                new RowDefinition(new GridLength(2, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(8, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(personalizationButtonsGrid, 2);

        FinishIngredientPersonalization_Button = new Button
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Text = AppResources.General_Continue
        };
        Grid.SetRow(FinishIngredientPersonalization_Button, 1);
        Grid.SetColumn(FinishIngredientPersonalization_Button, 1);
        FinishIngredientPersonalization_Button.SetValue(VisualElement.StyleProperty, GetStaticResource("MainButtonStyle"));
        FinishIngredientPersonalization_Button.Clicked += FinishIngredientPersonalization_Button_Clicked;
        personalizationButtonsGrid.Children.Add(FinishIngredientPersonalization_Button);

        CancelIngredientPersonalization_Button = new Button
        {
            VerticalOptions = LayoutOptions.Center,
            Text = AppResources.General_Cancel,
            TextColor = Colors.White
        };
        Grid.SetRow(CancelIngredientPersonalization_Button, 3);
        Grid.SetColumn(CancelIngredientPersonalization_Button, 1);
        CancelIngredientPersonalization_Button.SetValue(VisualElement.StyleProperty, GetStaticResource("CancelButtonStyle"));
        CancelIngredientPersonalization_Button.Clicked += CancelIngredientPersonalization_Button_Clicked;
        personalizationButtonsGrid.Children.Add(CancelIngredientPersonalization_Button);
        Ingredient_Personalization_Overlay.Children.Add(personalizationButtonsGrid);
        rootGrid.Children.Add(Ingredient_Personalization_Overlay);

        Content = rootGrid;
    }

    /// <summary>
    /// A null handler adds no tap recognizer, which is how the Order tab is made inert. The icon
    /// row gets 2.5 of 3.5 stars, about 71% of the tab height.
    /// </summary>
    private Grid CreateMenuTab(int column, string icon, string text, EventHandler<TappedEventArgs> tapped)
    {
        var tab = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(tab, column);

        if (tapped != null)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            tab.GestureRecognizers.Add(tap);
        }

        tab.Children.Add(new Image
        {
            Source = ImageSource.FromFile(icon),
            Aspect = Aspect.AspectFit,
            Margin = new Thickness(7)
        });

        var label = new Label
        {
            Text = text,
            TextColor = Colors.White
        };
        Grid.SetRow(label, 1);
        label.SetValue(VisualElement.StyleProperty, GetStaticResource("RobotoTabText"));
        tab.Children.Add(label);

        return tab;
    }

    /// <summary>
    /// Page resources win over application resources for the same key; an unknown key yields null.
    /// </summary>
    private object GetStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
