/*
 * Builds a template that shows each item's Name in a top-left label, styled from resources looked
 * up by key. Lookup checks the page's resources first, then the application's, and yields null
 * when neither has the key.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Order
{
    public partial class OrderSummaryPage : ContentPage
    {
        private DataTemplate CreateItemNameTemplate()
        {
            // The lambda runs once per created view, so the resource lookups repeat for every
            // label.
            return new DataTemplate(() =>
            {
                Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                label.SetBinding(Label.TextProperty, "Name");

                // The type pattern skips styling when the key is missing or holds another type.
                if (FindResource("RobotoMicro") is Style style)
                {
                    label.Style = style;
                }

                if (FindResource("MediumLightGrayText") is Color textColor)
                {
                    label.TextColor = textColor;
                }

                return label;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Null makes the caller's type checks fail, so the label keeps its default style and
            // color.
            return null;
        }
    }
}
