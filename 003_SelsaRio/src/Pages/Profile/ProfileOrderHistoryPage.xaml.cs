namespace SelsaRio.Pages.Profile;

public partial class ProfileOrderHistoryPage : ContentPage
{
    public ProfileOrderHistoryPage()
    {
        InitializeComponent();
    }
}
