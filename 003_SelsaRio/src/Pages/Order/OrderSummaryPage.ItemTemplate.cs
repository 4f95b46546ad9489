/*
 * Builds the data template, in code, that draws each order line on the order summary page. The
 * left side shows the quantity, an "x" and the upper-cased name, with an indented list of
 * modifications below them. The right side shows remove, decrease and increase buttons above the
 * price, and a thin separator follows. Every label, list and button visibility binds by property
 * name to the item's binding context, so the item type has to expose Quantity, Name,
 * ProductChilds, Price and the three ...ButtonVisibility properties. Button clicks go to handlers
 * on the page, and styles are resolved through LookupStyle.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls.Internals;
namespace SelsaRio.Pages.Order
{
    public partial class OrderSummaryPage : ContentPage, INotifyPropertyChanged
    {
        private DataTemplate CreateOrderItemTemplate()
        {
            // The factory lambda runs each time the list needs a new item view, so every item gets
            // its own controls, bindings and event subscriptions.
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout();
                // Each item gets its own name scope, so the same element names can be registered
                // in every item without clashing with the other items' registrations.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(itemLayout, nameScope);

                // The star columns split 2:1, so a 300-wide item gives 200 to the details and 100
                // to the actions.
                var itemGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                        new ColumnDefinition(GridLength.Star)
                    },
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Star),
                        new RowDefinition(GridLength.Star)
                    }
                };

                var detailGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Star),
                        new RowDefinition(GridLength.Auto)
                    }
                };

                // The three Auto columns hold the quantity, the "x" and the name in that order,
                // each sized to its own text.
                var headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                var quantityLabel = new Label
                {
                    Style = LookupStyle("RobotoHeader"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0)
                };
                // The binding is by string path, so if the item has no Quantity property the label
                // simply stays empty.
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                headerGrid.Children.Add(quantityLabel);

                var timesLabel = new Label
                {
                    Text = "x",
                    Style = LookupStyle("RobotoHeader"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0)
                };
                Grid.SetColumn(timesLabel, 1);
                headerGrid.Children.Add(timesLabel);

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0),
                    Style = LookupStyle("RobotoHeader"),
                    TextTransform = TextTransform.Uppercase,
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(nameLabel, 2);
                headerGrid.Children.Add(nameLabel);

                detailGrid.Children.Add(headerGrid);

                // The left margin of 30 indents the modifications under the header line, and each
                // modification is drawn with the template from CreateItemNameTemplate.
                var modificationsCollectionView = new CollectionView
                {
                    StyleId = "MenuModifications_CollectionView",
                    Margin = new Thickness(30, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical),
                    ItemTemplate = CreateItemNameTemplate()
                };
                nameScope.RegisterName("MenuModifications_CollectionView", modificationsCollectionView);
                // The modifications list is fed from the item's ProductChilds, so the list changes
                // when that collection changes.
                modificationsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ProductChilds");
                Grid.SetRow(modificationsCollectionView, 1);
                detailGrid.Children.Add(modificationsCollectionView);

                itemGrid.Children.Add(detailGrid);

                var actionsGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Fill,
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Star),
                        new RowDefinition(GridLength.Star)
                    }
                };
                // This places the price and the buttons in the narrower right-hand column of the
                // item grid.
                Grid.SetColumn(actionsGrid, 1);

                var buttonsGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star)
                    }
                };
                Grid.SetColumn(buttonsGrid, 1);

                var removeProductButton = new ImageButton
                {
                    StyleId = "RemoveProduct_Button",
                    Source = ImageSource.FromFile("product_remove_icon.png"),
                    Margin = new Thickness(5),
                    HeightRequest = 25
                };
                nameScope.RegisterName("RemoveProduct_Button", removeProductButton);
                // The item itself decides whether each button appears, through its bound
                // visibility flag.
                removeProductButton.SetBinding(VisualElement.IsVisibleProperty, "RemoveItemButtonVisibility");
                // A handler is attached to every button the template creates. It receives the
                // tapped button as sender, and that button's BindingContext is the order line it
                // belongs to.
                removeProductButton.Clicked += RemoveProduct_Button_Clicked;
                // The remove and decrease buttons both sit in column 0, so which one is seen
                // depends on their two visibility bindings.
                buttonsGrid.Children.Add(removeProductButton);

                var decreaseQuantityButton = new ImageButton
                {
                    StyleId = "DecreaseQuantity_Button",
                    Source = ImageSource.FromFile("product_decrease_icon.png"),
                    Margin = new Thickness(5),
                    HeightRequest = 25
                };
                nameScope.RegisterName("DecreaseQuantity_Button", decreaseQuantityButton);
                decreaseQuantityButton.SetBinding(VisualElement.IsVisibleProperty, "DecreaseQuantityButtonVisibility");
                decreaseQuantityButton.Clicked += DecreaseQuantity_Button_Clicked;
                buttonsGrid.Children.Add(decreaseQuantityButton);

                var increaseQuantityButton = new ImageButton
                {
                    StyleId = "IncreaseQuantity_Button",
                    Source = ImageSource.FromFile("product_add_icon.png"),
                    Margin = new Thickness(5),
                    HeightRequest = 25
                };
                nameScope.RegisterName("IncreaseQuantity_Button", increaseQuantityButton);
                increaseQuantityButton.SetBinding(VisualElement.IsVisibleProperty, "IncreaseQuantityButtonVisibility");
                // The increase button takes the second star column, to the right of the remove and
                // decrease buttons.
                Grid.SetColumn(increaseQuantityButton, 1);
                increaseQuantityButton.Clicked += IncreaseQuantity_Button_Clicked;
                buttonsGrid.Children.Add(increaseQuantityButton);

                actionsGrid.Children.Add(buttonsGrid);

                var priceLabel = new Label
                {
                    Style = LookupStyle("RobotoHeader"),
                    TextColor = Colors.Black,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");
                // The price sits in the lower row of the actions grid and is aligned to its
                // bottom, below the buttons.
                Grid.SetRow(priceLabel, 1);
                actionsGrid.Children.Add(priceLabel);

                itemGrid.Children.Add(actionsGrid);
                itemLayout.Children.Add(itemGrid);

                // The separator is a 1-high light gray line with 10 units of margin above and
                // below, placed after the item grid in the stack.
                var separator = new BoxView
                {
                    HeightRequest = 1,
                    Color = Colors.LightGray,
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumnSpan(separator, 3);
                itemLayout.Children.Add(separator);

                return itemLayout;
            });
        }

        /// <summary>
        /// Looks up a style by key in the page's own resources first, then in the application's
        /// resources. It returns null if the key is found in neither, or if the value found is not
        /// a Style. A label given a null Style keeps its default look.
        /// </summary>
        private Style LookupStyle(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value as Style;
            // The check on Application.Current avoids a null dereference when no application
            // instance is available.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
