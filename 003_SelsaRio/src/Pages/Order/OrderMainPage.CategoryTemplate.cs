/*
 * Builds, in code, the visual tree for one menu category item: a horizontal stack holding a label
 * bound to the item's Name, followed by a vertical yellow divider line. A name scope on the stack
 * registers the label, so visual state setters can reach it by name. The "CommonStates" group
 * switches the label between plain yellow text and bold black text when the item is selected.
 * Colors and styles are read from the application resources each time the tree is built.
 */
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.Order;

[QueryProperty(nameof(ChosenRestaurant), nameof(ChosenRestaurant))]
public partial class OrderMainPage : ContentPage, INotifyPropertyChanged
{
    private sealed class MenuCategoryTemplate
    {
        internal object LoadDataTemplate()
        {
            var label = new Label();
            var line = new Line();
            var horizontalStackLayout = new HorizontalStackLayout();
            var nameScope = new NameScope();
            // Setters whose TargetName is "Label_MenuName" find the label through this scope, so
            // the registration must stay on the same stack that holds the visual state groups.
            NameScope.SetNameScope(horizontalStackLayout, nameScope);
            ((INameScope)nameScope).RegisterName("Label_MenuName", label);
            // Any StyleId the label already has is kept.
            if (label.StyleId == null)
            {
                label.StyleId = "Label_MenuName";
            }

            // The "Normal" and "Selected" names are the ones selection-aware item hosts such as a
            // CollectionView switch between, so they must be spelled exactly.
            var visualStateGroup = new VisualStateGroup
            {
                Name = "CommonStates"
            };

            var normalState = new VisualState
            {
                Name = "Normal"
            };
            normalState.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Colors.Transparent
            });
            normalState.Setters.Add(new Setter
            {
                TargetName = "Label_MenuName",
                Property = Label.FontAttributesProperty,
                Value = FontAttributes.None
            });
            normalState.Setters.Add(new Setter
            {
                TargetName = "Label_MenuName",
                Property = Label.TextColorProperty,
                Value = FindResource("MainYellow")
            });
            visualStateGroup.States.Add(normalState);

            var selectedState = new VisualState
            {
                Name = "Selected"
            };
            // The background stays transparent in both states, so selection shows only through the
            // label's weight and color.
            selectedState.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Colors.Transparent
            });
            selectedState.Setters.Add(new Setter
            {
                TargetName = "Label_MenuName",
                Property = Label.FontAttributesProperty,
                Value = FontAttributes.Bold
            });
            selectedState.Setters.Add(new Setter
            {
                TargetName = "Label_MenuName",
                Property = Label.TextColorProperty,
                Value = Colors.Black
            });
            visualStateGroup.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(horizontalStackLayout).Add(visualStateGroup);

            label.SetBinding(Label.TextProperty, new Binding("Name"));
            // This starting color matches the Normal state.
            label.SetValue(Label.TextColorProperty, FindResource("MainYellow"));
            label.SetValue(VisualElement.StyleProperty, FindResource("RobotoHeader"));
            label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            // The right margin of 10 keeps the text from touching the divider.
            label.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 10, 0.0));
            horizontalStackLayout.Children.Add(label);

            // The points (0,0) to (0,120) draw a vertical stroke 120 units tall. End alignment and
            // a margin of 10 at top and bottom place it at the right edge of its slot.
            line.SetValue(Line.X1Property, 0.0);
            line.SetValue(Line.Y1Property, 0.0);
            line.SetValue(Line.X2Property, 0.0);
            line.SetValue(Line.Y2Property, 120.0);
            line.SetValue(Shape.StrokeProperty, FindResource("MainYellow"));
            line.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            line.SetValue(View.MarginProperty, new Thickness(0.0, 10));
            line.SetValue(Shape.StrokeThicknessProperty, 2.0);
            horizontalStackLayout.Children.Add(line);
            return horizontalStackLayout;
        }

        /// <summary>
        /// Only the application-level dictionary is searched, so each key must exist there.
        /// </summary>
        private static object FindResource(string key)
        {
            return Application.Current.Resources[key];
        }
    }
}
