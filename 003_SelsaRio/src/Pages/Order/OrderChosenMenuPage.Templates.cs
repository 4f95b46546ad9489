/*
 * Builds in code the views for the chosen-menu page: one option row for the current menu level,
 * and a DataTemplate for ingredient tiles. CreateMenuLevelProductTemplate returns a single
 * finished row object, while CreateIngredientItemTemplate returns a template whose factory builds
 * a fresh tile for each item. Both bind their controls to data properties by name. Both attach
 * their buttons to click handlers on this same page instance, so every row or tile shares those
 * handlers.
 */
using SelsaRio.Models;
using SelsaRio.Pages.Order;
using SelsaRio.Resources.Localization;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Runtime.Serialization.Json;

namespace SelsaRio.Pages.Order;

public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{

    /// <summary>
    /// Builds one option row of the current menu level: picture, name, price and the add button,
    /// with a divider under it. The row's BindingContext is a MenuPageContentDataTemplate.
    /// </summary>
    private object CreateMenuLevelProductTemplate()
    {
        // OneTime means the picture is read only when the BindingContext is set, so a later change
        // to ProductImage does not refresh it.
        var productImage = new Image { Margin = new Thickness(5) };
        productImage.SetBinding(Image.SourceProperty, "ProductImage", BindingMode.OneTime);

        var productNameLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start,
            TextTransform = TextTransform.Uppercase,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        productNameLabel.SetBinding(Label.TextProperty, "Name");
        Grid.SetColumn(productNameLabel, 1);

        var productPriceLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            TextTransform = TextTransform.Uppercase,
            VerticalOptions = LayoutOptions.Center
        };
        productPriceLabel.SetBinding(Label.TextProperty, "ProductPrice");
        Grid.SetColumn(productPriceLabel, 2);
        // The page's own resources are checked first, then the application's. The ?? false covers
        // a null Application.Current. If neither holds the key, both labels keep only the
        // properties set above. If the value is not a Style, the as cast yields null.
        if (Resources.TryGetValue("RobotoMicro", out var robotoMicro) || (Application.Current?.Resources.TryGetValue("RobotoMicro", out robotoMicro) ?? false))
        {
            productNameLabel.Style = robotoMicro as Style;
            productPriceLabel.Style = robotoMicro as Style;
        }

        var productButton = new ImageButton
        {
            StyleId = "Product_Button",
            HorizontalOptions = LayoutOptions.End,
            Source = ImageSource.FromFile("product_add_icon.png"),
            VerticalOptions = LayoutOptions.End
        };
        // A new button is created on each call, so each row subscribes the same handler
        // separately.
        productButton.Clicked += MenuProduct_Button_Clicked;
        Grid.SetRow(productButton, 1);
        Grid.SetColumn(productButton, 1);

        // The two star tracks on each side split the spare space evenly, which centres the fixed
        // 5-unit middle row and column where the button is placed.
        var buttonGrid = new Grid
        {
            Margin = new Thickness(15),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(5)), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(5)), new RowDefinition(GridLength.Star) }
        };
        buttonGrid.Children.Add(productButton);
        // The button grid goes into the fourth column of the row grid, after the image, name and
        // price.
        Grid.SetColumn(buttonGrid, 3);

        // The columns are weighted 1:2:1:1. On a row 250 units wide they come out as 50, 100, 50
        // and 50, so the name gets twice the width of each other column.
        var productGrid = new Grid
        {
            HeightRequest = 75,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        // The image has no Grid.SetColumn call, so it takes the defaults of column 0, row 0.
        productGrid.Children.Add(productImage);
        productGrid.Children.Add(productNameLabel);
        productGrid.Children.Add(productPriceLabel);
        productGrid.Children.Add(buttonGrid);

        // The row grid is stacked above a 1-unit light grey line that separates it from the next
        // option.
        var itemLayout = new StackLayout();
        itemLayout.Children.Add(productGrid);
        itemLayout.Children.Add(new BoxView
        {
            HeightRequest = 1,
            Color = Colors.LightGray,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End
        });
        return itemLayout;
    }

    private DataTemplate CreateIngredientItemTemplate()
    {
        // The factory runs once for each displayed item. Each tile gets its own controls and its
        // own handler subscriptions, and each tile binds to that item's Image, Name, Quantity and
        // IncrementVisibility.
        return new DataTemplate(() =>
        {
            var ingredientImage = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(1),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 50
            };
            ingredientImage.SetBinding(Image.SourceProperty, "Image");

            var ingredientNameLabel = new Label
            {
                FontSize = 12,
                FontFamily = "Roboto_Regular",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Colors.Black,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };
            ingredientNameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(ingredientNameLabel, 1);

            // The image row is weighted 2:1 against the name row below it.
            var ingredientInfoGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(2, GridUnitType.Star)),
                    new RowDefinition(GridLength.Star)
                }
            };
            ingredientInfoGrid.Children.Add(ingredientImage);
            ingredientInfoGrid.Children.Add(ingredientNameLabel);

            // The decrease button is always visible, unlike the increase button whose visibility
            // is bound. It sits in column 0 by default.
            var decreaseButton = new ImageButton
            {
                StyleId = "DecreaseIngredientQuantity_Button",
                IsVisible = true,
                Source = ImageSource.FromFile("product_decrease_icon.png"),
                Margin = new Thickness(30, 10, 0, 10),
                Aspect = Aspect.AspectFit
            };
            decreaseButton.Clicked += DecreaseIngredientQuantity_Button_Clicked;

            var quantityLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            quantityLabel.SetBinding(Label.TextProperty, "Quantity");
            // This uses the same page-then-application lookup as the RobotoMicro style. Without a
            // match, the quantity label keeps only its bold text.
            if (Resources.TryGetValue("RobotoSmall", out var robotoSmall) || (Application.Current?.Resources.TryGetValue("RobotoSmall", out robotoSmall) ?? false))
            {
                quantityLabel.Style = robotoSmall as Style;
            }
            Grid.SetColumn(quantityLabel, 1);

            var increaseButton = new ImageButton
            {
                StyleId = "IncreaseIngredientQuantity_Button",
                Source = ImageSource.FromFile("product_add_icon.png"),
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 10, 30, 10),
                HorizontalOptions = LayoutOptions.Center
            };
            // IncrementVisibility lets the data hide the add button, for example once a quantity
            // limit is reached, while decrease stays available.
            increaseButton.SetBinding(VisualElement.IsVisibleProperty, "IncrementVisibility");
            Grid.SetColumn(increaseButton, 2);
            increaseButton.Clicked += IncreaseIngredientQuantity_Button_Clicked;

            // The columns are weighted 3:0.5:3. At 130 units wide that gives 60, 10 and 60, a
            // narrow centre column for the quantity number.
            var quantityGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(3, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.5, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(3, GridUnitType.Star))
                }
            };
            Grid.SetRow(quantityGrid, 1);
            quantityGrid.Children.Add(decreaseButton);
            quantityGrid.Children.Add(quantityLabel);
            quantityGrid.Children.Add(increaseButton);

            // There are two equal rows: ingredient picture and name on top, and the quantity
            // controls below, placed there by the SetRow call earlier.
            var itemGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star)
                }
            };
            itemGrid.Children.Add(ingredientInfoGrid);
            itemGrid.Children.Add(quantityGrid);

            var itemLayout = new StackLayout();
            itemLayout.Children.Add(itemGrid);
            return itemLayout;
        });
    }
}
