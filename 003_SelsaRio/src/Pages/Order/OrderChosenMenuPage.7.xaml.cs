using SelsaRio.Resources.Localization;
using RestaurantApp.ViewModels;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{
	public OrderChosenMenuPage()
	{
		InitializeComponent();
		// The page binds to itself, so the list looks up CatalogItems on this page.
		BindingContext = this;
	}

}
