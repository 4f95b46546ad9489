// Stand-in for CommunityToolkit.Maui's MaskedBehavior: keeps an input's text in the shape of Mask,
// where each UnmaskedCharacter is a typed character and every other mask character is inserted.
using System.Text;

namespace CommunityToolkit.Maui.Behaviors;

public class MaskedBehavior : Behavior<InputView>
{
    public string? Mask { get; set; }

    public char UnmaskedCharacter { get; set; } = 'X';

    protected override void OnAttachedTo(InputView bindable)
    {
        base.OnAttachedTo(bindable);
        bindable.TextChanged += OnTextChanged;
        ApplyMask(bindable);
    }

    protected override void OnDetachingFrom(InputView bindable)
    {
        bindable.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(bindable);
    }

    void OnTextChanged(object? sender, TextChangedEventArgs e) => ApplyMask((InputView)sender!);

    void ApplyMask(InputView view)
    {
        if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(view.Text))
            return;

        var typed = view.Text.Where(c => c == UnmaskedCharacter || !Mask.Contains(c)).ToArray();
        var masked = new StringBuilder();
        var next = 0;
        for (var i = 0; i < Mask.Length && next < typed.Length; i++)
            masked.Append(Mask[i] == UnmaskedCharacter ? typed[next++] : Mask[i]);

        var text = masked.ToString();
        if (text != view.Text)
            view.Text = text;
    }
}
