// Stands in for the phone: a device and a renderer, not rebuilt. This draws the screen as text: the
// visible elements of the current page, or of the popup open over it, one a line; each element the
// user can act on gets a number and its name. Collections draw their items through their
// ItemTemplate, each item's view made once and kept, as a renderer keeps it.
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;
using ZXing.Net.Maui.Controls;

namespace PhoneHost;

/// <summary>An element of a drawn screen the user can act on.</summary>
sealed record Control(int Number, string? Name, Element Element, string Kind, string Text, int Index = -1);

/// <summary>The views a renderer keeps for the items of each collection.</summary>
sealed class ItemViews
{
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> views = new();

    /// <summary>The item's view, made from the collection's ItemTemplate the first time.</summary>
    public View For(ItemsView collection, object item)
    {
        var cache = views.GetOrCreateValue(collection);
        if (cache.TryGetValue(item, out var view))
            return view;
        var template = collection.ItemTemplate;
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, collection);
        view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
        view.BindingContext = item;
        view.Parent = collection;
        return cache[item] = view;
    }
}

sealed class Screen
{
    static readonly FieldInfo NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic)!;
    static readonly Dictionary<Type, FieldInfo[]> ElementFields = new();

    readonly StringBuilder text = new();
    readonly Element root;
    readonly ItemViews itemViews;
    readonly Func<WebView, string?> webAddress;
    int plainTextHidden;
    string bullet = "";

    public List<Control> Controls { get; } = new();

    public string Text => text.ToString();

    /// <summary>Draws the page, or the popup open over it.</summary>
    public Screen(Page? page, Popup? popup, ItemViews itemViews, Func<WebView, string?> webAddress)
    {
        this.itemViews = itemViews;
        this.webAddress = webAddress;
        root = (Element?)popup ?? page ?? new ContentPage();
        text.AppendLine(popup != null ? $"== popup {popup.GetType().Name} over {page?.GetType().Name} ==" : $"== {page?.GetType().Name ?? "(no page)"} ==");
        Draw(root, 1);
    }

    void Draw(object? content, int depth)
    {
        if (content is string plain)
            Line(depth, plain);
        if (content is not Element element || element is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 })
            return;
        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
        {
            Add(depth, view, "tap", Quote(string.Join(" | ", Texts(view))));
            // Labels inside a tappable view appear only in that view's quoted text, not as their
            // own lines, although a device shows them in place; the counter nests, so labels under
            // a tappable view inside another stay hidden too.
            plainTextHidden++;
            DrawChildren(element, depth);
            plainTextHidden--;
            return;
        }
        switch (element)
        {
            case Label label:
                if (plainTextHidden == 0)
                    Line(depth, LabelText(label));
                break;
            case Button button:
                Add(depth, button, "button", string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File ?? "" : Quote(button.Text));
                break;
            case ImageButton image:
                Add(depth, image, "imagebutton", (image.Source as FileImageSource)?.File ?? "(image)");
                break;
            case Entry entry:
                Add(depth, entry, "entry", InputText(entry, entry.IsPassword));
                break;
            case Editor editor:
                Add(depth, editor, "editor", InputText(editor, false));
                break;
            case CheckBox box:
                Add(depth, box, "checkbox", box.IsChecked ? "[x]" : "[ ]");
                break;
            case Picker picker:
                Add(depth, picker, "picker", picker.SelectedIndex >= 0 ? Quote(picker.Items[picker.SelectedIndex]) : $"[{picker.Title}]");
                break;
            case DatePicker date:
                Add(depth, date, "date", Quote(date.Date?.ToString(date.Format)));
                break;
            case ProgressBar bar:
                Line(depth, $"progress {Math.Round(bar.Progress * 100)}%");
                break;
            case ActivityIndicator indicator:
                if (indicator.IsRunning)
                    Line(depth, "[loading]");
                break;
            case BarcodeGeneratorView code:
                // The QR code appears as its value and matrix size, where a device draws the code
                // as an image.
                Line(depth, $"[QR {code.Value} {code.Matrix?.Width}x{code.Matrix?.Height}]");
                break;
            case WebView web:
                Add(depth, web, "web", "");
                // A WebView is drawn as its address, or else as the text lines of its HTML with
                // script, style and head blocks removed, where a device renders the page and runs
                // its scripts.
                var address = webAddress(web) ?? (web.Source as UrlWebViewSource)?.Url;
                foreach (var line in address != null ? ["url " + address] : HtmlText((web.Source as HtmlWebViewSource)?.Html))
                    Line(depth + 1, line);
                break;
            case RefreshView refresh:
                Add(depth, refresh, "refresh", refresh.IsRefreshing ? "(refreshing)" : "");
                Draw(refresh.Content, depth);
                break;
            case SwipeView swipe:
                // The swipe items are listed with the view at once, though a device shows them
                // only after the user swipes.
                var items = new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.SelectMany(query => query);
                Add(depth, swipe, "swipe", Quote(string.Join(" | ", items.Select(query => query is SwipeItem item ? item.Text : string.Join(" ", Texts(((SwipeItemView)query).Content))))));
                Draw(swipe.Content, depth);
                break;
            case ItemsView collection:
                DrawItems(collection, depth);
                break;
            default:
                DrawChildren(element, depth);
                break;
        }
    }

    void DrawChildren(Element element, int depth)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
            Draw(child, depth);
    }

    void DrawItems(ItemsView collection, int depth)
    {
        var items = Phone.Items(collection);
        var selectable = collection is SelectableItemsView { SelectionMode: not SelectionMode.None } ? (SelectableItemsView)collection : null;
        if (selectable != null)
            Add(depth, collection, "list", $"({items.Count} items)");
        if (collection is StructuredItemsView structured)
            Draw(structured.Header, depth);
        if (items.Count == 0)
            Draw(collection.EmptyView, depth);
        for (int i = 0; i < items.Count; i++)
        {
            var view = itemViews.For(collection, items[i]);
            if (selectable != null)
                Add(depth + 1, collection, "item", i + (Equals(selectable.SelectedItem, items[i]) || selectable.SelectedItems?.Contains(items[i]) == true ? " (selected)" : ""), i);
            else
                bullet = "- ";
            Draw(view, depth + (selectable != null ? 2 : 1));
            bullet = "";
        }
        if (collection is StructuredItemsView withFooter)
            Draw(withFooter.Footer, depth);
    }

    void Line(int depth, string? line)
    {
        foreach (var part in (line ?? "").Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            text.Append(' ', depth * 2).Append(bullet).AppendLine(part);
            bullet = "";
        }
    }

    void Add(int depth, Element element, string kind, string shown, int index = -1)
    {
        var control = new Control(Controls.Count + 1, NameOf(element), element, kind, shown, index);
        Controls.Add(control);
        var name = control.Name != null && index < 0 ? "#" + control.Name : "";
        var disabled = element is VisualElement { IsEnabled: false } ? "(disabled)" : "";
        text.Append(' ', depth * 2).Append(bullet).AppendLine(string.Join(" ", new[] { $"[{control.Number}]", kind, shown, name, disabled }.Where(query => query.Length > 0)));
        bullet = "";
    }

    /// <summary>The element's x:Name, else the page's or popup's field that holds it, else its StyleId.</summary>
    string? NameOf(Element element)
    {
        for (var scoped = element; scoped != null; scoped = scoped.Parent)
            if (NameScope.GetNameScope(scoped) is NameScope scope && ((Dictionary<object, string>)NameScopeValues.GetValue(scope)!).TryGetValue(element, out var name))
                return name;
        var field = FieldsOf(root.GetType()).FirstOrDefault(query => ReferenceEquals(query.GetValue(root), element));
        return field?.Name ?? element.StyleId;
    }

    static FieldInfo[] FieldsOf(Type type)
    {
        lock (ElementFields)
        {
            if (!ElementFields.TryGetValue(type, out var fields))
            {
                var own = new List<FieldInfo>();
                for (var declaring = type; declaring != null && declaring.Assembly != typeof(Element).Assembly && declaring.Assembly != typeof(Popup).Assembly; declaring = declaring.BaseType)
                    own.AddRange(declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(query => typeof(Element).IsAssignableFrom(query.FieldType)));
                ElementFields[type] = fields = own.ToArray();
            }
            return fields;
        }
    }

    /// <summary>The visible texts inside a view, as the user reads them.</summary>
    static IEnumerable<string> Texts(Element? element)
    {
        if (element == null || element is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 })
            yield break;
        var own = element switch
        {
            Label label => LabelText(label),
            Button button => button.Text,
            InputView input => input.Text,
            _ => null,
        };
        if (!string.IsNullOrWhiteSpace(own))
            yield return own.Replace('\n', ' ').Trim();
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var inner in Texts(child))
                yield return inner;
    }

    static string LabelText(Label label)
    {
        var shown = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(query => query.Text)) : label.Text;
        if (label.TextType == TextType.Html)
            shown = string.Join("\n", HtmlText(shown));
        return label.TextTransform switch
        {
            TextTransform.Uppercase => shown?.ToUpperInvariant(),
            TextTransform.Lowercase => shown?.ToLowerInvariant(),
            _ => shown,
        } ?? "";
    }

    static string InputText(InputView input, bool password)
        => string.IsNullOrEmpty(input.Text) ? $"[{input.Placeholder}]" : Quote(password ? new string('•', input.Text.Length) : input.Text);

    static string Quote(string? shown) => string.IsNullOrEmpty(shown) ? "" : "\"" + shown + "\"";

    /// <summary>The lines of text an HTML page shows.</summary>
    static IEnumerable<string> HtmlText(string? html)
    {
        html = Regex.Replace(html ?? "", @"<(script|style|head)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"<br\s*/?>|</(p|div|li|h\d|tr|title)>", "\n", RegexOptions.IgnoreCase);
        html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        return html.Split('\n').Select(query => Regex.Replace(query, @"\s+", " ").Trim()).Where(query => query.Length > 0);
    }
}
