namespace SelsaRio.Controls;

/// <summary>
/// A date picker that shows Placeholder while its date is below DateLower, which stands for no date.
/// </summary>
public class PlaceholderDatePicker : DatePicker
{
    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PlaceholderDatePicker), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((PlaceholderDatePicker)bindable).UpdatePlaceholder());

    public PlaceholderDatePicker()
    {
        DateSelected += (sender, e) => UpdatePlaceholder();
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    /// <summary>Dates below this one mean "no date"; the picker's lowest date is just under it.</summary>
    public DateTime DateLower { get; set; } = new DateTime(1900, 1, 2);

    public void UpdatePlaceholder()
    {
        Format = Date < DateLower ? "'" + Placeholder + "'" : "dd/MM/yyyy";
    }
}
