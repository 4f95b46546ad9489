// Stands in for the phone: a device and a renderer, not rebuilt. The Phone starts the app as a
// phone's OS does (its main loop, its services, MauiProgram.CreateMauiApp, the window) and gives
// the user's hand: taps, typed text and the back button, each followed by running the app until it
// is quiet. The tests and the console (Program.cs) drive the app through it.
using System.Reflection;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;
using RestaurantServer;

namespace PhoneHost;

public sealed class Phone : IDisposable
{
    static readonly FieldInfo LoadedHandlers = typeof(VisualElement).GetField("_loaded", BindingFlags.Instance | BindingFlags.NonPublic)!;
    static readonly MethodInfo RouteKeys = typeof(Routing).GetMethod("GetRouteKeys", BindingFlags.Static | BindingFlags.NonPublic)!;
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
    static readonly Assembly App = typeof(SelsaRio.MauiProgram).Assembly;
    static Dictionary<FieldInfo, object?>? freshStatics;
    static Phone? current;

    readonly MainLoop loop = new();
    LoopDispatcher dispatcher;
    LoopContext context;
    readonly ItemViews itemViews = new();
    readonly ConditionalWeakTable<WebView, string> webAddresses = new();
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new();
    readonly List<string> launched = new();
    readonly List<Exception> crashes = new();
    readonly string? temporaryStorage;
    int crashesReported;
    Screen? shown;

    Phone(string storageFile, bool temporary)
    {
        dispatcher = new LoopDispatcher(loop);
        DispatcherProvider.SetCurrent(dispatcher);
        context = new LoopContext(loop);
        temporaryStorage = temporary ? storageFile : null;
        loop.Crashed = Crash;
        Console.SetOut(TextWriter.Synchronized(new TeeWriter(console, output)));
        Device.Install(loop, storageFile, App, Launch, action => dispatcher.Dispatch(action));
    }

    /// <summary>A new phone with empty storage, and the restaurant's server started again.</summary>
    public static Phone Start()
    {
        current?.Dispose();
        Server.Restart();
        return Start(Path.GetTempFileName(), true);
    }

    /// <summary>A new phone whose secure storage is kept in the file, on the running server.</summary>
    public static Phone Start(string storageFile) => Start(storageFile, false);

    static Phone Start(string storageFile, bool temporary)
    {
        current?.Dispose();
        var phone = current = new Phone(storageFile, temporary);
        try
        {
            phone.Boot();
        }
        catch
        {
            phone.Dispose();
            throw;
        }
        return phone;
    }

    /// <summary>Closes the app and starts it again: same storage, same server.</summary>
    public void Restart() => Boot();

    /// <summary>The screen as text (the popup when one is open over the page).</summary>
    public string Screen => OnMain(Render).Text;

    public Page? CurrentPage => Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page;

    public Popup? Popup => Popup.OpenPopups.LastOrDefault();

    /// <summary>What the app and the server printed while the phone ran.</summary>
    public string Output => output.ToString();

    /// <summary>The addresses the app handed to other apps (the store, a browser).</summary>
    public IReadOnlyList<string> Launched => launched;

    /// <summary>The exceptions that escaped to the main loop.</summary>
    public IReadOnlyList<Exception> Crashes => crashes;

    /// <summary>Runs the app until it is quiet and gives the screen.</summary>
    public string Show() => Act(null);

    public void Tap(string target)
    {
        var control = Find(target);
        if (control.Element is VisualElement { IsEnabled: false })
        {
            Console.WriteLine($"({target} is disabled: the tap does nothing)");
            return;
        }
        Act(control.Kind switch
        {
            "button" or "imagebutton" => ((IButton)control.Element).Clicked,
            "checkbox" => () => ((CheckBox)control.Element).IsChecked ^= true,
            "tap" => () =>
            {
                foreach (var recognizer in ((View)control.Element).GestureRecognizers.OfType<TapGestureRecognizer>().Where(query => query.NumberOfTapsRequired <= 1))
                    SendTapped.Invoke(recognizer, BindingFlags.DoNotWrapExceptions, null, [control.Element, null], null);
            },
            "item" => () => SelectItem(control, control.Index),
            "entry" or "editor" => () => { },
            _ => throw new ArgumentException(Cannot(target, control)),
        });
    }

    public void Type(string target, string text)
    {
        var control = Find(target);
        Act(control.Element switch
        {
            InputView input => () => input.Text = text,
            DatePicker date => () => date.Date = DateTime.ParseExact(text, "dd-MM-yyyy", null),
            _ => throw new ArgumentException(Cannot(target, control)),
        });
    }

    /// <summary>The keyboard's enter key in an entry.</summary>
    public void Enter(string target)
    {
        var control = Find(target);
        Act(control.Element is Entry entry ? entry.SendCompleted : throw new ArgumentException(Cannot(target, control)));
    }

    /// <summary>Picks the picker's or the collection's item at the index.</summary>
    public void Select(string target, int index)
    {
        var control = Find(target);
        var count = control.Element switch
        {
            Picker picker => picker.Items.Count,
            SelectableItemsView collection when control.Kind == "list" => Items(collection).Count,
            _ => throw new ArgumentException(Cannot(target, control)),
        };
        if (index < 0 || index >= count)
            throw new ArgumentException($"{target} has no item {index}");
        Act(control.Element is Picker choice ? () => choice.SelectedIndex = index : () => SelectItem(control, index));
    }

    /// <summary>Swipes the view and invokes its swipe items.</summary>
    public void Swipe(string target)
    {
        var control = Find(target);
        Act(control.Element is SwipeView swipe
            ? () => { foreach (var item in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.SelectMany(query => query).ToList()) item.OnInvoked(); }
            : throw new ArgumentException(Cannot(target, control)));
    }

    /// <summary>Pulls the view down to refresh it.</summary>
    public void Refresh(string target)
    {
        var control = Find(target);
        Act(control.Element is RefreshView refresh ? () => refresh.IsRefreshing = true : throw new ArgumentException(Cannot(target, control)));
    }

    /// <summary>The web view's page moves on to the address, as a payment gateway's page does.</summary>
    public void Navigate(string target, string address)
    {
        var control = Find(target);
        if (control.Element is not WebView web)
            throw new ArgumentException(Cannot(target, control));
        Act(() =>
        {
            var source = new UrlWebViewSource { Url = address };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, address);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            webAddresses.AddOrUpdate(web, address);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, address, WebNavigationResult.Success));
        });
    }

    /// <summary>Opens a route, as a link into the app would.</summary>
    public void Go(string route)
    {
        if (!((HashSet<string>)RouteKeys.Invoke(null, null)!).Contains(route.Split('?')[0]))
            throw new ArgumentException($"the app has no route {route}");
        Act(async () => await (Shell.Current ?? throw new InvalidOperationException("the app has no shell")).GoToAsync(route));
    }

    /// <summary>The back button: it closes a popup that allows it, else goes back in the app.</summary>
    public void Back() => Act(() =>
    {
        if (Popup is Popup popup)
        {
            if (!popup.TapOutside())
                Console.WriteLine("(the popup stays: it cannot be dismissed)");
        }
        else if (Shell.Current?.SendBackButtonPressed() != true)
            Console.WriteLine("(back leaves the app)");
    });

    /// <summary>Runs the app until the screen shows the text; throws when it does not in time.</summary>
    public string WaitFor(string text, TimeSpan? timeout = null)
    {
        var until = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        var screen = OnMain(() =>
        {
            while (true)
            {
                var screen = Render();
                if (screen.Text.Contains(text))
                    return screen.Text;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"\"{text}\" did not show; the screen:\n{screen.Text}");
                while (loop.RunOne()) { }
                loop.Wait(50);
            }
        });
        ThrowNewCrash();
        return screen;
    }

    public void Dispose()
    {
        if (current != this)
            return;
        OnMain(CloseApp);
        Console.SetOut(console);
        current = null;
        if (temporaryStorage != null)
            File.Delete(temporaryStorage);
    }

    /// <summary>
    /// What the phone's OS does to start the app: MauiProgram.CreateMauiApp, the app with its
    /// window and handlers, the shell's first page shown (Appearing) and then loaded (Loaded).
    /// </summary>
    void Boot()
    {
        OnMain(CloseApp);
        dispatcher = new LoopDispatcher(loop);
        context = new LoopContext(loop);
        DispatcherProvider.SetCurrent(dispatcher);
        OnMain(() =>
        {
            var mauiApp = SelsaRio.MauiProgram.CreateMauiApp();
            var mauiContext = new PhoneContext(mauiApp.Services, dispatcher, new AnimationManager(new LoopTimer(loop)));
            var app = mauiApp.Services.GetRequiredService<IApplication>();
            app.Handler = new PhoneHandler(mauiContext);
#pragma warning disable CS0618
            var shell = (app as Application)?.MainPage as Shell;
#pragma warning restore CS0618
            Page? first = null;
            EventHandler? loaded = null;
            if (shell != null)
            {
                shell.Handler = new PhoneHandler(mauiContext);
                first = ((IShellContentController?)shell.CurrentItem?.CurrentItem?.CurrentItem)?.GetOrCreateContent();
                loaded = first == null ? null : (EventHandler?)LoadedHandlers.GetValue(first);
                if (loaded != null)
                    first!.Loaded -= loaded;
            }
            var window = (Window)app.CreateWindow(null);
            window.Handler = new PhoneHandler(mauiContext);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            if (loaded != null)
                first!.Loaded += loaded;
            loop.RunUntilQuiet(WaitingForUser);
            return Render();
        });
    }

    /// <summary>
    /// The app's process ends: its queued work, popups, window and routes go, and its static
    /// state is back to what a new process starts with.
    /// </summary>
    void CloseApp()
    {
        loop.Clear();
        Popup.Forget();
        Application.Current = null;
        typeof(Routing).GetMethod("Clear", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, null);
        freshStatics ??= (from type in App.GetTypes()
                          where !type.ContainsGenericParameters
                          from field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          where !field.IsLiteral && !field.IsInitOnly
                          select field).ToDictionary(field => field, field => field.DeclaringType!.TypeInitializer != null ? field.GetValue(null)
                              : field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        foreach (var (field, value) in freshStatics)
            field.SetValue(null, value);
        shown = null;
    }

    string Act(Action? action)
    {
        var screen = OnMain(() =>
        {
            if (action != null)
                loop.Post(action);
            loop.RunUntilQuiet(WaitingForUser);
            return Render();
        });
        ThrowNewCrash();
        return screen.Text;
    }

    /// <summary>Runs on the phone's main thread: the caller's thread becomes the loop's.</summary>
    T OnMain<T>(Func<T> action)
    {
        var previous = SynchronizationContext.Current;
        loop.Thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            return action();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    void OnMain(Action action) => OnMain(() => { action(); return 0; });

    bool WaitingForUser() => Popup.OpenPopups.Count > 0;

    Screen Render()
        => shown = new Screen(CurrentPage, Popup, itemViews, web => webAddresses.TryGetValue(web, out var address) ? address : null);

    /// <summary>An element by its number on the last screen shown, else by name (or text) on the current one.</summary>
    Control Find(string target)
    {
        if (int.TryParse(target, out var number))
            return shown?.Controls.FirstOrDefault(query => query.Number == number) ?? throw new ArgumentException($"no element {target} on the screen");
        var controls = OnMain(Render).Controls;
        return controls.FirstOrDefault(query => query.Name == target && query.Index < 0)
            ?? controls.FirstOrDefault(query => query.Text.Trim('"') == target)
            ?? throw new ArgumentException($"no element {target} on the screen");
    }

    internal static List<object> Items(ItemsView collection) => collection.ItemsSource?.Cast<object>().Where(query => query != null).ToList() ?? new();

    static void SelectItem(Control control, int index)
    {
        var collection = (SelectableItemsView)control.Element;
        var items = Items(collection);
        if (collection.SelectionMode == SelectionMode.Multiple)
            collection.SelectedItems.Add(items[index]);
        else
            collection.SelectedItem = items[index];
    }

    static string Cannot(string target, Control control) => $"{target} ({control.Kind}) does not take that: {control.Kind switch
    {
        "entry" or "editor" or "date" => "type into it",
        "picker" or "list" => "select an index",
        "swipe" => "swipe it",
        "refresh" => "refresh it",
        "web" => "navigate it to an address",
        _ => "tap it",
    }}";

    void Launch(string address)
    {
        launched.Add(address);
        Console.WriteLine("Launcher opens " + address);
    }

    void Crash(Exception crash)
    {
        crashes.Add(crash);
        Console.WriteLine($"!! crash: {crash.GetType().FullName}: {crash.Message}");
        foreach (var line in (crash.StackTrace ?? "").Split('\n').Where(query => query.TrimStart().StartsWith("at ")).Take(4))
            Console.WriteLine("     " + line.Trim());
    }

    /// <summary>A crash since the last verb makes this one throw.</summary>
    void ThrowNewCrash()
    {
        if (crashesReported == crashes.Count)
            return;
        var crash = crashes[crashesReported];
        crashesReported = crashes.Count;
        throw new InvalidOperationException($"the app crashed: {crash.GetType().Name}: {crash.Message}", crash);
    }

    /// <summary>Writes to the console and keeps a copy.</summary>
    sealed class TeeWriter(TextWriter console, TextWriter copy) : TextWriter
    {
        public override System.Text.Encoding Encoding => console.Encoding;

        public override void Write(char value)
        {
            console.Write(value);
            copy.Write(value);
        }

        public override void Write(string? value)
        {
            console.Write(value);
            copy.Write(value);
        }
    }
}
