// Stands in for the phone: a device and a renderer, not rebuilt. These are the phone's services that
// the app calls through MAUI Essentials, given to Essentials through its internal SetDefault/
// SetCurrent hooks as a phone's platform code would: secure storage kept in a file, the display,
// the main thread, the app's own information and the launcher. Permissions has no such hook and
// keeps throwing, as on a phone whose manifest lacks the permission.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace PhoneHost;

static class Device
{
    /// <summary>Gives Essentials the phone's services.</summary>
    public static void Install(MainLoop loop, string storageFile, Assembly app, Action<string> launched, Action<Action> dispatch)
    {
        Hook(typeof(SecureStorage), "SetDefault", new FileSecureStorage(storageFile));
        Hook(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        Hook(typeof(AppInfo), "SetCurrent", new PhoneAppInfo(app));
        Hook(typeof(Launcher), "SetDefault", new PhoneLauncher(launched));
        Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => loop.IsMainThread), dispatch);
    }

    static void Hook(Type type, string name, params object[] implementation)
        => type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, implementation);
}

/// <summary>Secure storage as a JSON file of keys and values, so a restart keeps what was stored.</summary>
sealed class FileSecureStorage(string file) : ISecureStorage
{
    readonly object gate = new();

    Dictionary<string, string> Read()
        => File.Exists(file) && new FileInfo(file).Length > 0 ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))! : new();

    public Task<string?> GetAsync(string key)
    {
        lock (gate)
            return Task.FromResult(Read().GetValueOrDefault(key));
    }

    public Task SetAsync(string key, string value)
    {
        lock (gate)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            var values = Read();
            var removed = values.Remove(key);
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (gate)
            File.WriteAllText(file, "{}");
    }
}

/// <summary>A phone's screen: 1080 x 2400 pixels, portrait, at density 2.75.</summary>
sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>The installed app's name, package and version: the app assembly's.</summary>
sealed class PhoneAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name!;

    public string Name => app.GetName().Name!;

    public string VersionString => app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0];

    public Version Version => Version.Parse(VersionString);

    public string BuildString => app.GetName().Version!.ToString();

    public void ShowSettingsUI() => Console.WriteLine("Settings open for " + PackageName);

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>Opening an address hands it to another app: here it is printed and recorded.</summary>
sealed class PhoneLauncher(Action<string> launched) : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        launched(uri.OriginalString);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        launched(request.File?.FullPath ?? "");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
