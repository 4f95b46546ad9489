/*
 * Builds a page in code that shows the restaurant, the order number and status, and an
 * order-history list, under a back-arrow header and above a five-tab bottom menu. The constructor
 * builds the layout, subscribes to the store's add and delete events, and picks the column header
 * or the empty message from the current item count. When the page loads, and again after each
 * store change on the main thread, the history is loaded through a rules object that receives this
 * page. Each tab shows loading with the tapped cell, or its own field when no sender is given, and
 * then navigates.
 */
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Restaurant.Attributes;
using Restaurant.Stores;
using System;
using System.Collections.Generic;

namespace SelsaRio.Pages.Order
{
    /// <summary>
    /// In charge of following the orders
    /// </summary>
    public partial class OrderFollowPage : ContentPage
    {
        #region Constructor

        public OrderFollowPage()
        {
            // Must run first: it creates TransactionsHeader and NoTransactions_Label, which the
            // last two lines of the constructor read.
            InitializeComponent();

            OrderStore.TransactionItems.TransactionItemAdded += OnTransactionItemsChanged;
            OrderStore.TransactionItems.TransactionItemDeleted += OnTransactionItemsChanged;

            NotificationCenter.Subscribe<Model.Page>(this, Constants.CloseBottomSheet, (sender) => BT_Settings.Back());

            // For example, with 3 items the column header shows and the empty message hides; with
            // 0 the reverse.
            int transactionsCount = (OrderStore.TransactionItems != null && OrderStore.TransactionItems.Count != default) ? OrderStore.TransactionItems.Count : default;

            TransactionsHeader.IsVisible = transactionsCount > 0;
            NoTransactions_Label.IsVisible = transactionsCount == 0;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Kept as fields because the handlers below use them, for example the menu cells as
        /// fallback senders.
        /// </summary>
        private ActivityIndicator Loading;
        private Border Loading_Border;
        private Button Back_Arrow;
        private Grid TransactionsHeader;
        private CollectionView TransactionItems_CollectionView;
        private Label NoTransactions_Label;
        private Grid MenuButton_Home;
        private Grid MenuButton_Order;
        private Grid MenuButton_Card;
        private Grid MenuButton_Coupons;
        private Grid MenuButton_Profile;

        /// <summary>
        /// Three rows: a 60-unit header, the content, and a 60-unit menu. The spinner (ZIndex 11)
        /// sits above the dimming border (ZIndex 10), and both span all three rows.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "OrderFollowPage";
            HideSoftInputOnTapped = true;
            Shell.SetNavBarIsVisible(this, false);
            Loaded += ContentPage_Loaded;

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(60)),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(new GridLength(60))
                }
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
            mainGrid.Children.Add(Loading);

            Loading_Border = new Border
            {
                ZIndex = 10,
                IsVisible = false,
                BackgroundColor = Color.FromRgba(0, 0, 0, 128),
                Margin = new Thickness(-10),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRowSpan(Loading_Border, 3);
            mainGrid.Children.Add(Loading_Border);

            // Header
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(0.2, GridUnitType.Star))
                },
                HorizontalOptions = LayoutOptions.Fill
            };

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

            var backIconGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star)
                }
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
            headerGrid.Children.Add(backIconGrid);

            var titleLabel = new Label
            {
                Text = AppResources.Menu_Order,
                Style = (Style)FindStaticResource("RobotoPageTitle"),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            var headerBorder = new Border
            {
                Background = Brush.Black,
                Stroke = Brush.Black,
                StrokeShape = new Rectangle(),
                Content = headerGrid
            };
            mainGrid.Children.Add(headerBorder);

            // Content
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(40)),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(new GridLength(3, GridUnitType.Star)),
                    new RowDefinition(GridLength.Star)
                }
            };
            Grid.SetRow(contentGrid, 1);

            // Restaurant
            var restaurantLayout = new HorizontalStackLayout
            {
                Margin = new Thickness(30, 0, 0, 0)
            };

            var restaurantCityLabel = new Label
            {
                TextColor = Colors.White,
                Style = (Style)FindStaticResource("RobotoMicro"),
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                ZIndex = 2
            };
            restaurantCityLabel.SetBinding(Label.TextProperty, "RestaurantCity");
            restaurantLayout.Children.Add(restaurantCityLabel);

            var restaurantAddressLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Colors.White,
                Style = (Style)FindStaticResource("RobotoMicro"),
                VerticalOptions = LayoutOptions.Center
            };
            restaurantAddressLabel.SetBinding(Label.TextProperty, "RestaurantAddress");
            restaurantLayout.Children.Add(restaurantAddressLabel);

            var restaurantBorder = new Border
            {
                Margin = new Thickness(-10, 0, -10, 0),
                Stroke = Brush.Transparent,
                Content = restaurantLayout
            };
            restaurantBorder.SetValue(VisualElement.BackgroundProperty, FindStaticResource("MainYellow"));
            Grid.SetRow(restaurantBorder, 0);
            contentGrid.Children.Add(restaurantBorder);

            // Order
            var orderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star)
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(1.5, GridUnitType.Star))
                }
            };

            var orderTitleLabel = new Label
            {
                Text = AppResources.FollowOrderPage_Order,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Style = (Style)FindStaticResource("RobotoSmall")
            };
            orderGrid.Children.Add(orderTitleLabel);

            var orderNumberLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("RobotoMedium")
            };
            Grid.SetRow(orderNumberLabel, 1);
            orderNumberLabel.SetBinding(Label.TextProperty, "OrderNumber");
            orderGrid.Children.Add(orderNumberLabel);

            var statusTitleLabel = new Label
            {
                Text = AppResources.FollowOrderPage_Status,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Style = (Style)FindStaticResource("RobotoSmall")
            };
            Grid.SetColumn(statusTitleLabel, 1);
            orderGrid.Children.Add(statusTitleLabel);

            var orderStatusLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("RobotoMedium")
            };
            Grid.SetRow(orderStatusLabel, 1);
            Grid.SetColumn(orderStatusLabel, 1);
            orderStatusLabel.SetBinding(Label.TextProperty, "OrderStatus");
            orderGrid.Children.Add(orderStatusLabel);

            var orderBorder = new Border
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(-5),
                Stroke = Brush.Transparent,
                Content = orderGrid
            };
            orderBorder.SetValue(VisualElement.BackgroundProperty, FindStaticResource("LightGrayHeader"));
            Grid.SetRow(orderBorder, 1);
            contentGrid.Children.Add(orderBorder);

            // Order history
            var historyGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(new GridLength(3, GridUnitType.Star))
                }
            };
            Grid.SetRow(historyGrid, 2);

            var historyTitleLabel = new Label
            {
                Text = AppResources.FollowOrderPage_OrderHistory,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindStaticResource("RobotoMedium"),
                Margin = new Thickness(0, 25, 0, 0),
                TextTransform = TextTransform.Uppercase
            };
            historyGrid.Children.Add(historyTitleLabel);

            TransactionsHeader = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            Grid.SetRow(TransactionsHeader, 0);

            var dateHeaderLabel = new Label
            {
                Text = AppResources.CardPage_Data,
                FontSize = 15,
                FontFamily = "Roboto_Regular",
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(dateHeaderLabel, 0);
            dateHeaderLabel.SetValue(Label.TextColorProperty, FindStaticResource("LightGrayText"));
            TransactionsHeader.Children.Add(dateHeaderLabel);

            var storeHeaderLabel = new Label
            {
                Text = AppResources.FollowOrderPage_Store,
                FontSize = 15,
                FontFamily = "Roboto_Regular",
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(storeHeaderLabel, 1);
            storeHeaderLabel.SetValue(Label.TextColorProperty, FindStaticResource("LightGrayText"));
            TransactionsHeader.Children.Add(storeHeaderLabel);

            var valueHeaderLabel = new Label
            {
                Text = AppResources.FollowOrderPage_Value,
                FontSize = 15,
                FontFamily = "Roboto_Regular",
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(valueHeaderLabel, 2);
            valueHeaderLabel.SetValue(Label.TextColorProperty, FindStaticResource("LightGrayText"));
            TransactionsHeader.Children.Add(valueHeaderLabel);

            historyGrid.Children.Add(TransactionsHeader);

            TransactionItems_CollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 20, 0, 0),
                VerticalOptions = LayoutOptions.Fill,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(LoadOrderItemTemplate)
            };
            Grid.SetRow(TransactionItems_CollectionView, 1);
            historyGrid.Children.Add(TransactionItems_CollectionView);

            NoTransactions_Label = new Label
            {
                Text = AppResources.CardTransactionsPage_NoTransactions,
                Style = (Style)FindStaticResource("RobotoSmall"),
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Colors.Black,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(NoTransactions_Label, 1);
            historyGrid.Children.Add(NoTransactions_Label);

            contentGrid.Children.Add(historyGrid);
            mainGrid.Children.Add(contentGrid);

            // Bottom menu
            var menuGrid = new Grid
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
            Grid.SetRow(menuGrid, 2);
            menuGrid.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MainYellow"));

            MenuButton_Home = CreateMenuButton(0, "menu_home.png", AppResources.Menu_Home, Home_Tapped);
            menuGrid.Children.Add(MenuButton_Home);

            MenuButton_Order = CreateMenuButton(1, "menu_order.png", AppResources.Menu_Order, Order_Tapped);
            MenuButton_Order.Background = Brush.Black;
            menuGrid.Children.Add(MenuButton_Order);

            MenuButton_Card = CreateMenuButton(2, "menu_card.png", AppResources.Menu_Card, Card_Tapped);
            menuGrid.Children.Add(MenuButton_Card);

            MenuButton_Coupons = CreateMenuButton(3, "menu_challenge.png", AppResources.Menu_Challenge, Coupon_Tapped);
            menuGrid.Children.Add(MenuButton_Coupons);

            MenuButton_Profile = CreateMenuButton(4, "menu_profile.png", AppResources.Menu_profile, Profile_Tapped);
            menuGrid.Children.Add(MenuButton_Profile);

            mainGrid.Children.Add(menuGrid);

            Content = mainGrid;
        }

        /// <summary>
        /// The icon row is 2.5 times as tall as the label row; a single tap anywhere in the cell
        /// raises the given handler.
        /// </summary>
        private static Grid CreateMenuButton(int column, string iconFile, string text, EventHandler<TappedEventArgs> tapped)
        {
            var button = new Grid
            {
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                    new RowDefinition(GridLength.Star)
                }
            };
            Grid.SetColumn(button, column);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += tapped;
            button.GestureRecognizers.Add(tapGesture);

            button.Children.Add(new Image
            {
                Source = ImageSource.FromFile(iconFile),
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
        /// Returns null when there is no current Application or the key is missing, so a cast such
        /// as (Style) then gives a null style rather than throwing.
        /// </summary>
        private static object FindStaticResource(string key)
        {
            var application = Microsoft.Maui.Controls.Application.Current;
            return application != null && application.Resources.TryGetValue(key, out object value) ? value : null;
        }

        #endregion

        #region Events

        /// <summary>
        /// Shows the final order message only when there is text. A popup failure is reported with
        /// code UImpVe104, and the page stays open.
        /// </summary>
        private async void ContentPage_Loaded(object sender, EventArgs e)
        {
            // The first load of the history; later loads follow the store's events.
            LoadOrdersHistory();

            if (!string.IsNullOrWhiteSpace(EventViewModel.GetFinalMessageFromPedidoRealizado))
            {
                try
                {
                    await App.Current.MainPage.ShowPopupAsync(new GeneralMessage(Title, EventViewModel.GetFinalMessageFromPedidoRealizado), BT_Settings.popUpOptions);
                }
                catch (Exception exc)
                {
                    await ExceptionHandling(new List<MenssageException> { new MenssageException { Exception = exc, Throw = false, Title = AppResources.MyCards_GeneralMsg + " - UImpVe104" } });
                }
            }
        }

        private async void BackArrow_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Shell.Current == null)
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopAsync();
                else
                    await Shell.Current.Navigation.PopAsync();

                // Removing before adding keeps at most one subscription from this page, even after
                // repeated back taps, since removing an absent handler does nothing.
                HomePage.PopupCloseEventSub -= PopupCloseEventSub;
                HomePage.PopupCloseEventSub += PopupCloseEventSub;
            }
            catch (Exception exc)
            {
                // Throw is set here, unlike the Loaded handler, so the failure is shown to the
                // customer, who stays on this page.
                await ExceptionHandling(new List<MenssageException> { new MenssageException { Exception = exc, Throw = true, Title = AppResources.OrderFollowPage_OrderHistory } });
            }
            finally
            {
                // Runs whether the pop succeeded or failed.
                SetLoadingBarVisible(false);
            }
        }

        private void PopupCloseEventSub(object sender, EventArgs args)
        {
            new Model.Page(GetType().ToString()).UnAssignedEventViewModel(this);

            // Passing a null sender makes Profile_Tapped fall back to MenuButton_Profile.
            Profile_Tapped(null, null);
        }

        private async void OnTransactionItemsChanged(object sender, EventArgs e)
        {
            // Closes the loading popup and reloads on the main thread, whatever thread raised the
            // store event.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                CloseLoadingPopup(true);
                LoadOrdersHistory();
            });
        }

        private async void LoadOrdersHistory()
        {
            // The rules object is given this page and returns the GetOrdersHistory operation,
            // which is then awaited.
            DynamicHelper response = new OrdersHistoryPageRules().GetDynamicFunction(OrdersHistoryPageRules.eFunctions.GetOrdersHistory, this);
            await response.MethodToExecute();
        }

        #endregion

        #region Touch

        private void Home_Tapped(object sender, TappedEventArgs e)
        {
            // The sender is null when called from code, so the matching tab's field is used
            // instead; each tab below follows this pattern.
            Loading_Visibility(sender ?? MenuButton_Home);
            Raise_Tapped(DestinationPages.HomePage);
        }

        private void Order_Tapped(object sender, TappedEventArgs e)
        {
            Loading_Visibility(sender ?? MenuButton_Order);
            // The Order tab leads to MenuPage.
            Raise_Tapped(DestinationPages.MenuPage);
        }

        private void Card_Tapped(object sender, TappedEventArgs e)
        {
            Loading_Visibility(sender ?? MenuButton_Card);
            Raise_Tapped(DestinationPages.CardPage);
        }

        private void Profile_Tapped(object sender, TappedEventArgs e)
        {
            Loading_Visibility(sender ?? MenuButton_Profile);
            Raise_Tapped(DestinationPages.ProfilePage);
        }

        private void Coupon_Tapped(object sender, TappedEventArgs e)
        {
            Loading_Visibility(sender ?? MenuButton_Coupons);
            Raise_Tapped(DestinationPages.ChallengePage);
        }

        #endregion
    }
}
