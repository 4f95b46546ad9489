/*
 * Builds, in code, the visual tree for one product row in the order list. The left area shows the
 * product image, name and price, and a tap on it raises ProductInfo_Tapped. The right area holds
 * an add button that raises Product_Button_Clicked. A one-pixel separator sits under the row, and
 * the root layout is returned as a plain object.
 */
namespace SelsaRio.Pages.Order;

using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

public partial class OrderMainPage : ContentPage, INotifyPropertyChanged
{
	private object LoadProductItemTemplate()
	{
		// Each call makes a new layout with its own name scope, so the names registered below are
		// unique per row and do not clash between rows.
		var itemLayout = new StackLayout();
		var nameScope = new NameScope();
		NameScope.SetNameScope(itemLayout, nameScope);

		var infoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		infoTap.Tapped += ProductInfo_Tapped;

		var productImage = new Image { Aspect = Aspect.AspectFit };
		// This binding and the ones below use paths on the inherited binding context, so the row's
		// item must expose Image, Name and PriceString.
		productImage.SetBinding(Image.SourceProperty, "Image");

		var productNameLabel = new Label
		{
			StyleId = "Label_ProductName",
			HorizontalOptions = LayoutOptions.Start,
			TextColor = Colors.Black,
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(10, 0, 0, 0),
			FontAttributes = FontAttributes.Bold,
			TextTransform = TextTransform.Uppercase
		};
		((INameScope)nameScope).RegisterName("Label_ProductName", productNameLabel);
		productNameLabel.SetBinding(Label.TextProperty, "Name");
		Grid.SetColumn(productNameLabel, 1);
		// Page resources win, and application resources are read only when the page has no
		// RobotoMicro entry.
		productNameLabel.Style = (Style)(Resources.TryGetValue("RobotoMicro", out var robotoMicro)
			? robotoMicro
			: Application.Current.Resources["RobotoMicro"]);

		// Star sizes 1 and 3 give the image a quarter of the width and the text three quarters.
		var infoGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(3, GridUnitType.Star))
			}
		};
		infoGrid.GestureRecognizers.Add(infoTap);
		infoGrid.Children.Add(productImage);
		infoGrid.Children.Add(productNameLabel);

		// The price, right-aligned beside the name.
		var productPriceLabel = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, TextColor = Colors.Black, Style = productNameLabel.Style };
		// The price shares column 1 with the name, and their Start and End alignments put them on
		// opposite sides.
		productPriceLabel.SetBinding(Label.TextProperty, "PriceString");
		Grid.SetColumn(productPriceLabel, 1);
		infoGrid.Children.Add(productPriceLabel);

		var productButton = new ImageButton
		{
			StyleId = "Product_Button",
			Source = ImageSource.FromFile("product_add_icon.png"),
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.End
		};
		((INameScope)nameScope).RegisterName("Product_Button", productButton);
		// Row 1, column 1 is the centre cell of the 3x3 grid below.
		Grid.SetColumn(productButton, 1);
		Grid.SetRow(productButton, 1);
		productButton.Clicked += Product_Button_Clicked;

		// With 1:5:1 stars, a 70-wide area loses 30 to the margin, which leaves 40, and the centre
		// column then gets 40*5/7, about 28.6.
		var buttonGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(5, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Star)
			},
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition(GridLength.Star),
				new RowDefinition(new GridLength(5, GridUnitType.Star)),
				new RowDefinition(GridLength.Star)
			},
			Margin = new Thickness(15)
		};
		Grid.SetColumn(buttonGrid, 2);
		buttonGrid.Children.Add(productButton);

		// With 4:1 stars on a 350-wide row, the info area gets 280 and the button area 70, at a
		// fixed height of 75.
		var productGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition(new GridLength(4, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Star)
			},
			HorizontalOptions = LayoutOptions.Fill,
			HeightRequest = 75
		};
		productGrid.Children.Add(infoGrid);
		productGrid.Children.Add(buttonGrid);
		itemLayout.Children.Add(productGrid);

		var separator = new BoxView
		{
			HeightRequest = 1,
			Color = Colors.LightGray,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.End
		};
		Grid.SetRow(separator, 1);
		Grid.SetColumnSpan(separator, 3);
		itemLayout.Children.Add(separator);

		return itemLayout;
	}
}
