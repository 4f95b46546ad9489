/*
 * Builds the row template for the card transaction list, where each row is a four-column grid of
 * equal width showing store name, date, value and discount from left to right, with a thin second
 * row holding a divider line. Every label takes the "RobotoCaption" style, which is looked up in
 * the page's resources first and then in the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Card
{
    /// <summary>
    /// Represents the CardTransactionsPage class, which is a ContentPage used for displaying card transactions.
    /// </summary>
    public partial class CardTransactionsPage : ContentPage
    {
        /// <summary>
        /// Creates the data template for a single card transaction row.
        /// </summary>
        /// <returns>The data template.</returns>
        private DataTemplate CreateTransactionItemTemplate()
        {
            // The factory runs for each row the list creates, and the bindings resolve against
            // that row's item, so the property names in them must match the item's properties.
            return new DataTemplate(() =>
            {
                // Row 0 takes the remaining height for the labels, and row 1 is a fixed 0.2-unit
                // row that holds only the divider.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star)
                    },
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Star),
                        new RowDefinition(new GridLength(0.2, GridUnitType.Absolute))
                    }
                };

                // No column is set, so this label sits in column 0 by default.
                var storeLabel = new Label
                {
                    Style = FindCaptionStyle(),
                    TextColor = Colors.Gray,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                storeLabel.SetBinding(Label.TextProperty, "Store_Name");
                grid.Children.Add(storeLabel);

                var discountLabel = new Label
                {
                    Style = FindCaptionStyle(),
                    TextColor = Colors.Gray,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(discountLabel, 3);
                discountLabel.SetBinding(Label.TextProperty, "Desconto");
                grid.Children.Add(discountLabel);

                var valueLabel = new Label
                {
                    Style = FindCaptionStyle(),
                    TextColor = Colors.Gray,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLabel, 2);
                valueLabel.SetBinding(Label.TextProperty, "Value");
                grid.Children.Add(valueLabel);

                var dateLabel = new Label
                {
                    TextColor = Colors.DarkGray,
                    Style = FindCaptionStyle(),
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(dateLabel, 1);
                // "{0:d}" is the short date pattern, so the text follows the current culture's
                // date format.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:d}"));
                grid.Children.Add(dateLabel);

                var divider = new BoxView
                {
                    HeightRequest = 1d,
                    Color = Colors.LightGray,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End
                };
                // Spanning all four columns makes the line run the full width of the row.
                Grid.SetColumnSpan(divider, 4);
                Grid.SetRow(divider, 1);
                grid.Children.Add(divider);

                // The grid is wrapped in a StackLayout, which becomes the template's root view.
                var layout = new StackLayout();
                layout.Children.Add(grid);
                return layout;
            });
        }

        /// <summary>
        /// Page-level resources are checked first, so a "RobotoCaption" defined on the page
        /// overrides the application's. If neither has the key, or the value is not a Style, it
        /// returns null. It runs once for each label, so each row does four lookups.
        /// </summary>
        private Style FindCaptionStyle()
        {
            if (Resources.TryGetValue("RobotoCaption", out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue("RobotoCaption", out value))
                return value as Style;
            return null;
        }
    }
}
