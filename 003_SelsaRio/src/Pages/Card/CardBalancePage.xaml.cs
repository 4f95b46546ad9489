namespace SelsaRio.Pages.Card;

public partial class CardBalancePage : ContentPage
{
    public CardBalancePage()
    {
        InitializeComponent();
    }
}
