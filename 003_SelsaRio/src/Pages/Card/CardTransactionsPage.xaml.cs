/*
 * Builds a card-movements page in code, checks on each appearance whether the user has a card, and
 * if so lists the customer's transactions. OnAppearing and the refresh button both run
 * InicializarFluxo, which reads the stored token and customer id, looks up card data through
 * AltCardService, and then either calls LoadTransactions or shows a no-card message.
 * LoadTransactions keeps the customer and payment-source ids in fields across calls and shows a
 * dimming overlay with a spinner while fetching. It replaces the list with a message label when
 * there are no results or an error occurs.
 */
namespace SelsaRio.Pages.Card;
using SelsaRio.Core;
using SelsaRio.Models.Card;
using SelsaRio.Resources.Localization;
using SelsaRio.Services.ConektaService;

public partial class CardTransactionsPage : ContentPage
{
    /// <summary>
    /// Set by ValidarStatusUsuario or LoadTransactions; once non-blank it is reused on later loads
    /// without reading secure storage again.
    /// </summary>
    private string _conektaCustomerId;
    /// <summary>
    /// Fetched only while blank; a blank result is just logged, because the transactions query uses
    /// only the customer id.
    /// </summary>
    private string _paymentSourceId;

    private ActivityIndicator Loading;
    private Border Loading_Border;
    private ImageButton Refresh_Button;
    private Button MyCard_Button;
    private Button Transactions_Button;
    private Grid TransactionsHeader;
    private CollectionView TransactionItems_CollectionView;
    private Label NoTransactions_Label;
    private Grid MenuButton_Home;
    private Grid MenuButton_Order;
    private Grid MenuButton_Card;
    private Grid MenuButton_Coupons;
    private Grid MenuButton_Profile;

    public CardTransactionsPage()
    {
        InitializeComponent();
        SetValue(Shell.NavBarIsVisibleProperty, false);
    }

    /// <summary>
    /// The root grid has a 60-unit title bar, a star-sized body and a 60-unit menu. Loading and
    /// Loading_Border span all three rows, and their ZIndex values (11 over 10) keep the spinner
    /// above the dim layer.
    /// </summary>
    private void InitializeComponent()
    {
        static object Res(string key) => Application.Current.Resources[key];

        Shell.SetNavBarIsVisible(this, false);
        HideSoftInputOnTapped = true;
        Background = Brush.White;
        Title = "CardTransactionsPage";

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(60))
            }
        };

        Loading = new ActivityIndicator
        {
            IsRunning = false,
            ZIndex = 11,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Color = (Color)Res("MainYellow"),
            Scale = 2
        };
        Grid.SetRowSpan(Loading, 3);
        root.Children.Add(Loading);

        Loading_Border = new Border
        {
            ZIndex = 10,
            IsVisible = false,
            BackgroundColor = Color.FromArgb("#20000000"),
            Margin = new Thickness(-10),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetRowSpan(Loading_Border, 3);
        root.Children.Add(Loading_Border);

        var titleBar = new Grid
        {
            BackgroundColor = Colors.Black,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star))
            }
        };
        Grid.SetRow(titleBar, 0);

        var titleLabel = new Label
        {
            Text = AppResources.Menu_Card,
            Style = (Style)Res("RobotoPageTitle")
        };
        Grid.SetColumn(titleLabel, 1);
        titleBar.Children.Add(titleLabel);

        Refresh_Button = new ImageButton
        {
            Source = "refresh_icon.png",
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = true
        };
        Grid.SetColumn(Refresh_Button, 2);
        Refresh_Button.Clicked += Refresh_Button_Clicked;
        titleBar.Children.Add(Refresh_Button);
        root.Children.Add(titleBar);

        var body = new Grid
        {
            Margin = new Thickness(0, 30, 0, 0),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(5, GridUnitType.Star))
            }
        };
        Grid.SetRow(body, 1);

        var tabs = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(2.3, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2.2, GridUnitType.Star))
            }
        };

        MyCard_Button = new Button
        {
            Style = (Style)Res("HeaderTextButton"),
            Text = AppResources.CardPage_MyCard
        };
        MyCard_Button.Clicked += MyCard_Button_Clicked;
        tabs.Children.Add(MyCard_Button);

        var balanceButton = new Button
        {
            Style = (Style)Res("HeaderTextButton"),
            Text = AppResources.CardPage_VoucherTitle
        };
        Grid.SetColumn(balanceButton, 1);
        balanceButton.Clicked += Balance_Button_Clicked;
        tabs.Children.Add(balanceButton);

        Transactions_Button = new Button
        {
            IsEnabled = false,
            Style = (Style)Res("HeaderTextButton"),
            Text = AppResources.CardPage_Movements,
            TextColor = Colors.Black
        };
        Grid.SetColumn(Transactions_Button, 2);
        tabs.Children.Add(Transactions_Button);

        var mosaicLine = new Image
        {
            Source = "mosaic_line.png",
            HorizontalOptions = LayoutOptions.Fill,
            Aspect = Aspect.AspectFit
        };
        Grid.SetRow(mosaicLine, 1);
        Grid.SetColumnSpan(mosaicLine, 3);
        tabs.Children.Add(mosaicLine);
        body.Children.Add(tabs);

        var listArea = new Grid
        {
            Margin = new Thickness(0, 15, 0, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(8, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.5, GridUnitType.Star))
            }
        };
        Grid.SetRow(listArea, 1);
        Grid.SetRowSpan(listArea, 2);

        var listContent = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(8, GridUnitType.Star))
            }
        };
        Grid.SetColumn(listContent, 1);

        TransactionsHeader = new Grid
        {
            VerticalOptions = LayoutOptions.Center,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var storeLabel = new Label
        {
            Text = "Loja",
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start,
            Style = (Style)Res("RobotoCaption"),
            TextColor = (Color)Res("LightGrayText")
        };
        TransactionsHeader.Children.Add(storeLabel);

        var dateLabel = new Label
        {
            Text = AppResources.CardPage_Data,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Style = (Style)Res("RobotoCaption"),
            TextColor = (Color)Res("LightGrayText")
        };
        Grid.SetColumn(dateLabel, 1);
        TransactionsHeader.Children.Add(dateLabel);

        var valueLabel = new Label
        {
            Text = AppResources.CardPage_Value,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Style = (Style)Res("RobotoCaption"),
            TextColor = (Color)Res("MainYellow")
        };
        Grid.SetColumn(valueLabel, 2);
        TransactionsHeader.Children.Add(valueLabel);

        var discountLabel = new Label
        {
            Text = "Desconto",
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Style = (Style)Res("RobotoCaption"),
            TextColor = (Color)Res("MainYellow")
        };
        Grid.SetColumn(discountLabel, 3);
        TransactionsHeader.Children.Add(discountLabel);
        listContent.Children.Add(TransactionsHeader);

        TransactionItems_CollectionView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            VerticalOptions = LayoutOptions.Fill,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 5 },
            ItemTemplate = CreateTransactionItemTemplate()
        };
        Grid.SetRow(TransactionItems_CollectionView, 1);
        listContent.Children.Add(TransactionItems_CollectionView);

        NoTransactions_Label = new Label
        {
            Text = AppResources.CardTransactionsPage_NoTransactions,
            Style = (Style)Res("RobotoSmall"),
            IsVisible = false,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetRow(NoTransactions_Label, 1);
        listContent.Children.Add(NoTransactions_Label);

        listArea.Children.Add(listContent);
        body.Children.Add(listArea);
        root.Children.Add(body);

        var menu = new Grid
        {
            BackgroundColor = (Color)Res("MainYellow"),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(menu, 2);

        MenuButton_Home = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(MenuButton_Home, 0);
        var homeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        homeTap.Tapped += Home_Tapped;
        MenuButton_Home.GestureRecognizers.Add(homeTap);
        MenuButton_Home.Children.Add(new Image { Source = "menu_home.png", Aspect = Aspect.AspectFit, Margin = new Thickness(7) });
        var homeLabel = new Label
        {
            Text = AppResources.Menu_Home,
            Style = (Style)Res("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(homeLabel, 1);
        MenuButton_Home.Children.Add(homeLabel);
        menu.Children.Add(MenuButton_Home);

        MenuButton_Order = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(MenuButton_Order, 1);
        var orderTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        orderTap.Tapped += Order_Tapped;
        MenuButton_Order.GestureRecognizers.Add(orderTap);
        MenuButton_Order.Children.Add(new Image { Source = "menu_order.png", Aspect = Aspect.AspectFit, Margin = new Thickness(7) });
        var orderLabel = new Label
        {
            Text = AppResources.Menu_Order,
            Style = (Style)Res("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(orderLabel, 1);
        MenuButton_Order.Children.Add(orderLabel);
        menu.Children.Add(MenuButton_Order);

        MenuButton_Card = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            Background = Brush.Black,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(MenuButton_Card, 2);
        MenuButton_Card.Children.Add(new Image { Source = "menu_card.png", Aspect = Aspect.AspectFit, Margin = new Thickness(7) });
        var cardLabel = new Label
        {
            Text = AppResources.Menu_Card,
            Style = (Style)Res("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(cardLabel, 1);
        MenuButton_Card.Children.Add(cardLabel);
        menu.Children.Add(MenuButton_Card);

        MenuButton_Coupons = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(MenuButton_Coupons, 3);
        var couponTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        couponTap.Tapped += Coupon_Tapped;
        MenuButton_Coupons.GestureRecognizers.Add(couponTap);
        MenuButton_Coupons.Children.Add(new Image { Source = "menu_challenge.png", Aspect = Aspect.AspectFit, Margin = new Thickness(7) });
        var challengeLabel = new Label
        {
            Text = AppResources.Menu_Challenge,
            Style = (Style)Res("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(challengeLabel, 1);
        MenuButton_Coupons.Children.Add(challengeLabel);
        menu.Children.Add(MenuButton_Coupons);

        MenuButton_Profile = new Grid
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.5, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(MenuButton_Profile, 4);
        var profileTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        profileTap.Tapped += Profile_Tapped;
        MenuButton_Profile.GestureRecognizers.Add(profileTap);
        MenuButton_Profile.Children.Add(new Image { Source = "menu_profile.png", Aspect = Aspect.AspectFit, Margin = new Thickness(7) });
        var profileLabel = new Label
        {
            Text = AppResources.Menu_profile,
            Style = (Style)Res("RobotoTabText"),
            TextColor = Colors.White
        };
        Grid.SetRow(profileLabel, 1);
        MenuButton_Profile.Children.Add(profileLabel);
        menu.Children.Add(MenuButton_Profile);

        root.Children.Add(menu);

        Content = root;
    }

    private async void Transactions_Button_Clicked(object sender, EventArgs e)
    {
        TransactionsHeader.BackgroundColor = (Color)Application.Current.Resources["DarkGray"];
    }

    async Task InicializarFluxo()
    {
        await ValidarStatusUsuario();
    }

    private async Task ValidarStatusUsuario()
    {
        string token = await SecureStorage.Default.GetAsync("auth_token");
        string conektaId = await SecureStorage.Default.GetAsync("conekta_customer_id");

        CardData? dataCard;
        // A stored customer id selects the existing-customer lookup and is cached for
        // LoadTransactions; without one, the parameterless lookup is used.
        if (!string.IsNullOrWhiteSpace(conektaId))
        {
            dataCard = await AltCardService.BuscarDadosCartaoUsuarioExistente(conektaId, token);
            _conektaCustomerId = conektaId;
        }
        else
        {
            dataCard = await AltCardService.BuscarDadosDoCartaoUsuario();
        }
        // Transactions are requested only when card data came back.
        if (dataCard is not null)
        {
            await LoadTransactions();
        }
        else
        {
            NoTransactions(AppResources.CardPage_NoCardFound);
        }
    }

    /// <summary>
    /// Wraps the flow as async void so OnAppearing, which cannot await, can start it.
    /// </summary>
    private async void OnAppearingMyCard()
    {
        await InicializarFluxo();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Marks the Card tab as the current section in the bottom menu.
        MenuButton_Card.BackgroundColor = (Color)Application.Current.Resources["Black"];

        OnAppearingMyCard();
    }

    private async void MyCard_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("CardMainPage");
    }

    private async void Balance_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("CardBalancePage");
    }

    private async void Refresh_Button_Clicked(object sender, EventArgs e)
    {
        // Clears the old rows before the reload starts.
        TransactionItems_CollectionView.ItemsSource = null;
        await InicializarFluxo();
    }

    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        await Utils.NavigateToPage("HighlightsPage");
    }

    private async void Order_Tapped(object sender, TappedEventArgs e)
    {
        await Utils.NavigateToPage("OrdersMapPage");
    }

    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        await Utils.NavigateToPage("CouponsMainPage");
    }

    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        await Utils.NavigateToPage("ProfileMainPage");
    }

    /// <summary>
    /// Shows the message in place of the list: the card could not be read.
    /// </summary>
    private void NoTransactions(string message)
    {
        // The label shares row 1 with the collection view, so the column header is hidden while
        // the message is shown.
        TransactionsHeader.IsVisible = false;
        NoTransactions_Label.Text = message;
        NoTransactions_Label.IsVisible = true;
    }

    /// <summary>
    /// Shows the message in place of the list: the card has no movements, or they could not be
    /// loaded.
    /// </summary>
    private void NoTransactionsLoaded(string message)
    {
        NoTransactions(message);
    }

    private async Task LoadTransactions()
    {
        try
        {
            // An id already cached by ValidarStatusUsuario takes precedence over reading storage.
            if (string.IsNullOrWhiteSpace(_conektaCustomerId))
            {
                _conektaCustomerId = await SecureStorage.Default.GetAsync("conekta_customer_id");
                if (string.IsNullOrWhiteSpace(_conektaCustomerId))
                {
                    Console.WriteLine("Falha: conekta_customer_id não encontrado. Não é possível carregar transações.");
                    NoTransactionsLoaded(AppResources.CardTransactionsPage_NoTransactions_Error);
                    return;
                }
            }

            if (string.IsNullOrWhiteSpace(_paymentSourceId))
            {
                var paymentSource = await AltCardService.BuscarDadosDoCartaoUsuario();
                _paymentSourceId = paymentSource?.Id;
                if (string.IsNullOrWhiteSpace(_paymentSourceId))
                {
                    Console.WriteLine("Falha: payment_source_id não encontrado. Não é possível carregar transações.");
                }
            }

            // The overlay is shown only after the id checks, so returning early from those checks
            // never displays it.
            Loading.IsRunning = true;
            Loading_Border.IsVisible = true;

            var transactions = await AltCardService.BuscarTodasTransacoes(_conektaCustomerId);

            // Both null and empty results set an empty list, so no rows remain, and then show the
            // message.
            if (transactions == null || !transactions.Any())
            {
                Console.WriteLine("Nenhuma transação encontrada para este cliente.");
                TransactionItems_CollectionView.ItemsSource = new List<TransactionHistory>();
                NoTransactionsLoaded(AppResources.CardTransactionsPage_NoTransactions);
                return;
            }

            Loading.IsRunning = false;
            Loading_Border.IsVisible = false;
            NoTransactions_Label.IsVisible = false;

            TransactionItems_CollectionView.ItemsSource = transactions;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao carregar transações (LoadTransactions): {ex.Message}");
            NoTransactionsLoaded(AppResources.CardTransactionsPage_NoTransactions_Error);
        }
        finally
        {
            // Runs on every exit, including the early returns and the catch, so the overlay is
            // never left covering the page.
            Loading.IsRunning = false;
            Loading_Border.IsVisible = false;
        }
    }
}
