namespace SelsaRio.Pages;

public partial class HighlightsPage : ContentPage
{
    public HighlightsPage()
    {
        InitializeComponent();
    }
}
