// Stand-in for the phone (not a product part): what a phone gives MAUI Essentials. Files and
// preferences live in the host's data folder, so a restart keeps the login; the network can be
// switched off and on; the sign-in browser follows the identity server's redirect by itself.
using System.Reflection;
using System.Text.Json;
using System.Web;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Host;

public static class Essentials
{
    public static PhoneConnectivity Connectivity { get; } = new();

    /// <summary>Hands each platform service to Essentials through its internal setter.</summary>
    public static void Install(string dataFolder, UiThread ui)
    {
        Directory.CreateDirectory(dataFolder);
        DispatcherProvider.SetCurrent(ui);
        Set(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => ui.IsCurrent), (Action<Action>)(a => ui.Dispatch(a)));
        Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(dataFolder));
        Set(typeof(Preferences), "SetDefault", new PhonePreferences(Path.Combine(dataFolder, "preferences.json")));
        Set(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage(Path.Combine(dataFolder, "securestorage.json")));
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        Set(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        Set(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        Set(typeof(WebAuthenticator), "SetDefault", new PhoneWebAuthenticator());
        Set(typeof(Browser), "SetDefault", new PhoneBrowser());
        Set(typeof(Launcher), "SetDefault", new PhoneLauncher());
        Set(typeof(Share), "SetDefault", new PhoneShare());
        GrantPermissions();
    }

    private static void Set(Type type, string setter, params object[] values) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, values);

    /// <summary>Every permission the app asks for is granted: Permissions has no setter, so its
    /// methods are patched.</summary>
    private static void GrantPermissions()
    {
        // Each prefix returns false, which makes Harmony skip the patched method. Status checks
        // and requests then report Granted without asking anyone. EnsureDeclared also stops
        // checking the platform manifest, where MAUI would throw for a permission that is not
        // declared.
        var harmony = new Harmony("host.permissions");
        var types = typeof(Permissions).GetNestedTypes().Where(t => typeof(Permissions.BasePermission).IsAssignableFrom(t));
        foreach (var type in types)
        {
            Patch(harmony, type, nameof(Permissions.BasePermission.CheckStatusAsync), nameof(Granted));
            Patch(harmony, type, nameof(Permissions.BasePermission.RequestAsync), nameof(Granted));
            Patch(harmony, type, nameof(Permissions.BasePermission.ShouldShowRationale), nameof(NoRationale));
            Patch(harmony, type, nameof(Permissions.BasePermission.EnsureDeclared), nameof(Declared));
        }
    }

    private static void Patch(Harmony harmony, Type type, string method, string prefix)
    {
        var original = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        if (original is { IsAbstract: false })
            harmony.Patch(original, prefix: new HarmonyMethod(typeof(Essentials).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
    }

    private static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    private static bool NoRationale(ref bool __result)
    {
        __result = false;
        return false;
    }

    private static bool Declared() => false;
}

public class PhoneFileSystem(string folder) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "data")).FullName;
    /// <summary>
    /// Package files are read from the program's own folder, whereas MAUI reads the assets packaged
    /// with the app.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Key/value pairs kept as JSON in one file.</summary>
public class JsonFileStore(string path)
{
    private readonly Dictionary<string, string> _values =
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

    public bool TryGet(string key, out string value)
    {
        lock (_values) return _values.TryGetValue(key, out value);
    }

    public void Set(string key, string value)
    {
        lock (_values) { _values[key] = value; Save(); }
    }

    public bool Remove(string key)
    {
        lock (_values) { var removed = _values.Remove(key); Save(); return removed; }
    }

    public void Clear()
    {
        lock (_values) { _values.Clear(); Save(); }
    }

    private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(_values));
}

public class PhonePreferences(string path) : IPreferences
{
    private readonly JsonFileStore _store = new(path);
    private static string Key(string key, string sharedName) => sharedName is null ? key : $"{sharedName}/{key}";

    public bool ContainsKey(string key, string sharedName = null) => _store.TryGet(Key(key, sharedName), out _);
    public void Remove(string key, string sharedName = null) => _store.Remove(Key(key, sharedName));
    /// <summary>
    /// sharedName is ignored and every key is removed, whereas MAUI's Clear(sharedName) empties
    /// only that named container.
    /// </summary>
    public void Clear(string sharedName = null) => _store.Clear();
    /// <summary>
    /// Any type that System.Text.Json can write is accepted, whereas MAUI Preferences throws
    /// NotSupportedException for types outside its fixed set of primitives, strings and dates.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null) => _store.Set(Key(key, sharedName), JsonSerializer.Serialize(value));
    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        _store.TryGet(Key(key, sharedName), out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
}

public class PhoneSecureStorage(string path) : ISecureStorage
{
    private readonly JsonFileStore _store = new(path);

    public Task<string> GetAsync(string key) => Task.FromResult(_store.TryGet(key, out var value) ? value : null);
    /// <summary>
    /// Values are written to the file as plain JSON text, whereas MAUI's SecureStorage encrypts
    /// them with the platform key store.
    /// </summary>
    public Task SetAsync(string key, string value) { _store.Set(key, value); return Task.CompletedTask; }
    public bool Remove(string key) => _store.Remove(key);
    public void RemoveAll() => _store.Clear();
}

/// <summary>Online unless switched off by the "offline" command.</summary>
public class PhoneConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => NetworkAccess == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Set(bool online)
    {
        NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

public class PhoneAppInfo : IAppInfo
{
    public string PackageName => "com.prilalin.lorremex";
    public string Name => "prilalin lorremex";
    public string VersionString => Version.ToString(3);
    public Version Version => new(1, 0, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() => Console.WriteLine("(settings opened)");
    /// <summary>
    /// The theme is always Light and ShowSettingsUI only prints, whereas MAUI reports the system
    /// theme and opens the app's settings page.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

public class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "Host";
    public string Manufacturer => "Host";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    /// <summary>
    /// Platform and Idiom are fixed as an Android phone, while Name and Version come from the host
    /// machine, so Version is the host's OS version.
    /// </summary>
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>The sign-in browser: asks the identity server for the authorize URL and hands back
/// the values of the callback it redirects to.</summary>
public class PhoneWebAuthenticator : IWebAuthenticator
{
    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options) =>
        AuthenticateAsync(options, CancellationToken.None);

    public async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options, CancellationToken cancellationToken)
    {
        // One request is made without following redirects, and the values are taken from the query
        // of its Location header only, whereas MAUI opens a browser, waits for the callback, and
        // also reads the values in the callback's fragment.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var response = await http.GetAsync(options.Url, cancellationToken);
        var location = response.Headers.Location ?? throw new TaskCanceledException("The sign-in was not completed.");
        var query = HttpUtility.ParseQueryString(location.Query);
        return new WebAuthenticatorResult(query.AllKeys.ToDictionary(k => k, k => query[k]));
    }
}

public class PhoneBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Console.WriteLine($"(browser opens {uri})");
        return Task.FromResult(true);
    }
}

public class PhoneLauncher : ILauncher
{
    /// <summary>
    /// Every URI counts as openable and opening only prints, whereas MAUI asks the operating system
    /// for an app that handles the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Console.WriteLine($"(opens {uri})"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { Console.WriteLine($"(opens file {request.File?.FullPath})"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

public class PhoneShare : IShare
{
    public Task RequestAsync(ShareTextRequest request) { Console.WriteLine($"(shares text {request.Text ?? request.Uri})"); return Task.CompletedTask; }
    public Task RequestAsync(ShareFileRequest request) { Console.WriteLine($"(shares file {request.File?.FullPath})"); return Task.CompletedTask; }
    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        foreach (var file in request.Files) Console.WriteLine($"(shares file {file.FullPath})");
        return Task.CompletedTask;
    }
}
