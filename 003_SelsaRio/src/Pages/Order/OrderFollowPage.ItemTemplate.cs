/*
 * Builds, in code, the view for one order row: a stack layout holding a fixed-height grid whose
 * three labels bind to Date, Store and Value on whatever binding context the row receives, plus a
 * full-width separator and an info icon. The method is static and creates a new view tree on each
 * call, so rows share no views.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Order;

public partial class OrderFollowPage : ContentPage {

        private static object LoadOrderItemTemplate()
        {
            var itemLayout = new StackLayout();
            // A name scope on the root lets FindByName on this layout find "MenuItem_Grid", which
            // is registered below; StyleId repeats that name on the grid itself.
            INameScope itemNameScope = new NameScope();
            NameScope.SetNameScope(itemLayout, itemNameScope);

            // The star widths add up to 5, so a 400-unit row gets columns of 104, 160, 96 and 40.
            var menuItemGrid = new Grid
            {
                HeightRequest = 60,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                }
            };
            itemNameScope.RegisterName("MenuItem_Grid", menuItemGrid);
            menuItemGrid.StyleId = "MenuItem_Grid";

            var dateLabel = new Label
            {
                FontSize = 14,
                FontFamily = "Roboto_Regular",
                TextColor = Colors.Gray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The binding path is a string resolved at runtime, so if the bound item lacks the
            // property, the label stays empty.
            dateLabel.SetBinding(Label.TextProperty, "Date");
            Grid.SetColumn(dateLabel, 0);
            menuItemGrid.Children.Add(dateLabel);

            var storeLabel = new Label
            {
                TextColor = Colors.Black,
                FontFamily = "Roboto_Regular",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            storeLabel.SetBinding(Label.TextProperty, "Store");
            Grid.SetColumn(storeLabel, 1);
            menuItemGrid.Children.Add(storeLabel);

            var valueLabel = new Label
            {
                TextColor = Colors.Black,
                FontFamily = "Roboto_Regular",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            valueLabel.SetBinding(Label.TextProperty, "Value");
            Grid.SetColumn(valueLabel, 2);
            menuItemGrid.Children.Add(valueLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = Colors.LightGray,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };
            // No column is set, so the separator starts at column 0 and spans all four; End
            // alignment places it at the bottom of the 60-high row.
            Grid.SetColumnSpan(separator, 4);
            menuItemGrid.Children.Add(separator);

            var infoIcon = new Image
            {
                Source = ImageSource.FromFile("transaction_info_icon.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(infoIcon, 3);
            // The icon is added last, so it draws above the separator where the two overlap.
            menuItemGrid.Children.Add(infoIcon);

            itemLayout.Children.Add(menuItemGrid);
            return itemLayout;
        }
}
