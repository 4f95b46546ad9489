using SelsaRio.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using RestaurantApp.Model;
using SelsaRio.Pages.Card;
using SelsaRio.Pages.Coupons;
using SelsaRio.Pages.Profile;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{
    //Variable responsável por identificar se é para abrir o Sub-menu e lidar com a logica na OrderMenuPage
    public bool isSubMenu { get; set; }

    //Variável que auxilia a identificar se é a primeira carga da página ou não
    public bool FirstLoad { get; set; } = true;

    //Objeto Produto que foi selecionado, que virá via QueryAttributes
    public SectionProductObject ProductObject { get; set; } = default!;

    //ID do item linkado no carrinho -> Se for -1, não tem
    public int LinkedCartItemId { get; set; } = -1;

    public OrderChosenMenuPage()
    {
        InitializeComponent();
        // The bindings of the page built in code resolve against this page's own properties, such
        // as TotalPriceValueText and MenuLevelTitle.
        this.BindingContext = this;
    }

    #region Bottom Menu EventsAction

    private async void Home_Tapped(object sender, TappedEventArgs e)
    {
        // Controls are disabled before the prompt is awaited so repeated taps cannot open several
        // prompts. They are re-enabled only when the user stays; after navigating away they stay
        // disabled.
        DisableControls();

        if (await AbandonCartQuestion())
        {
            Utils.NavigateToPage(nameof(HighlightsPage));
            return;
        }
        EnableControls();
    }

    private async void Card_Tapped(object sender, TappedEventArgs e)
    {
        DisableControls();

        if (await AbandonCartQuestion())
        {
            Utils.NavigateToPage(nameof(CardMainPage));
            return;
        }
        EnableControls();
    }

    private async void Coupon_Tapped(object sender, TappedEventArgs e)
    {
        DisableControls();

        if (await AbandonCartQuestion())
        {
            Utils.NavigateToPage(nameof(CouponsMainPage));
            return;
        }
        EnableControls();
    }

    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        DisableControls();

        if (await AbandonCartQuestion())
        {
            Utils.NavigateToPage(nameof(ProfileMainPage));
            return;
        }
        EnableControls();
    }

    #endregion

    /// <summary>
    /// Método serve para receber nossa query, com o produto clicado.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // As a sub-menu the page keeps its current ProductObject and ignores whatever the
        // navigation query carries.
        if (isSubMenu)
            return;

        // The key must be present or the indexer throws; a value of another type leaves
        // ProductObject null.
        ProductObject = (query["ChosenProductObject"] as SectionProductObject)!;
    }
}
