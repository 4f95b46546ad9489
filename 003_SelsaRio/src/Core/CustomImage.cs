namespace SelsaRio.Core;

/// <summary>
/// An image given by the path of a server image (AndroidMediaManager), so a binding can give the
/// path alone.
/// </summary>
public class CustomImage : Image
{
    public static readonly BindableProperty ImagePathProperty =
        BindableProperty.Create(nameof(ImagePath), typeof(string), typeof(CustomImage), null,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((CustomImage)bindable).Source = AndroidMediaManager.GetImageSource((string)newValue, AndroidMediaManager.ImageSize.Reduced));

    public string ImagePath
    {
        get => (string)GetValue(ImagePathProperty);
        set => SetValue(ImagePathProperty, value);
    }
}
