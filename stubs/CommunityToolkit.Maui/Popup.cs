// Stand-in for CommunityToolkit.Maui's Popup (the v1-v11 API the app uses): a view shown over the
// current page until Close is called. There is no screen here, so "shown" means listed in
// OpenPopups, which the phone stand-in (stubs/PhoneHost) draws over the page.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PhoneHost")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    static readonly List<Popup> openPopups = new();

    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    readonly TaskCompletionSource<object?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>The popups shown and not yet closed, the last one on top.</summary>
    public static IReadOnlyList<Popup> OpenPopups => openPopups;

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    public event EventHandler? Closed;

    internal Task<object?> Result => result.Task;

    internal void Open(Page page)
    {
        Parent = page;
        openPopups.Add(this);
    }

    public void Close(object? result = null)
    {
        if (!openPopups.Remove(this))
            return;
        this.result.TrySetResult(result);
        Closed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The phone closes the app: its popups go with it, closing nothing.</summary>
    internal static void Forget() => openPopups.Clear();

    /// <summary>A tap outside the popup: it closes with no result unless the popup forbids it.</summary>
    public bool TapOutside()
    {
        if (!CanBeDismissedByTappingOutsideOfPopup)
            return false;
        Close();
        return true;
    }
}

public static class PopupExtensions
{
    public static void ShowPopup<TPopup>(this Page page, TPopup popup) where TPopup : Popup
    {
        popup.Open(page);
    }

    /// <summary>Shows the popup and completes with the value it is closed with.</summary>
    public static Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, CancellationToken token = default) where TPopup : Popup
    {
        popup.Open(page);
        return popup.Result;
    }
}
