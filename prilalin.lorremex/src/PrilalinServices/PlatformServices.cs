/*
 * Thin adapters that pass each call of the common interfaces straight to a MAUI Essentials
 * default: MainThread, SecureStorage.Default, Connectivity.Current, Preferences.Default,
 * WebAuthenticator.Default and Application.Current. None of them holds state. Each call reads the
 * platform default at the moment it runs, so these classes can be created before the app's window
 * exists.
 */
using prilalin.lorremex.common.Interfaces;
using IConnectivity = prilalin.lorremex.common.Interfaces.IConnectivity;
using IPreferences = prilalin.lorremex.common.Interfaces.IPreferences;
using ISecureStorage = prilalin.lorremex.common.Interfaces.ISecureStorage;
using IWebAuthenticator = prilalin.lorremex.common.Interfaces.IWebAuthenticator;
using NetworkAccess = prilalin.lorremex.common.Interfaces.NetworkAccess;

namespace prilalin.lorremex.PrilalinServices;

// The platform APIs of MAUI Essentials behind the interfaces of the common part, so that the
// services and the BLE layer never call a platform static themselves.

public class CustomMainThread : IMainThread
{
    public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) =>
        MainThread.InvokeOnMainThreadAsync(funcTask);

    public Task InvokeOnMainThreadAsync(Func<Task> funcTask) =>
        MainThread.InvokeOnMainThreadAsync(funcTask);

    /// <summary>
    /// BeginInvokeOnMainThread gives back no task, so when this is called off the main thread it
    /// returns before the action has run.
    /// </summary>
    public void InvokeOnMainThread(Action action) =>
        MainThread.BeginInvokeOnMainThread(action);
}

public class CustomSecureStorage : ISecureStorage
{
    public Task<string> GetAsync(string key) => SecureStorage.Default.GetAsync(key);

    public Task SetAsync(string key, string value) => SecureStorage.Default.SetAsync(key, value);

    /// <summary>
    /// Gives false when no entry was stored under the key.
    /// </summary>
    public bool Remove(string key) => SecureStorage.Default.Remove(key);
}

public class CustomConnectivity : IConnectivity
{
    /// <summary>
    /// Both enums number their members alike, Unknown = 0 to Internet = 4.
    /// </summary>
    public NetworkAccess NetworkAccess => (NetworkAccess)(int)Connectivity.Current.NetworkAccess;
}

public class CustomPreferences : IPreferences
{
    public void Set(string key, string value) => Preferences.Default.Set(key, value);

    /// <summary>
    /// Gives defaultValue when the key has never been set.
    /// </summary>
    public string Get(string key, string defaultValue) => Preferences.Default.Get(key, defaultValue);
}

public class CustomWebAuthenticator : IWebAuthenticator
{
    /// <summary>
    /// A sign-in that the user cancels, or that fails on the platform, reaches the caller as the
    /// exception WebAuthenticator throws, because nothing here catches it.
    /// </summary>
    public async Task<CustomWebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
    {
        var result = await WebAuthenticator.Default.AuthenticateAsync(url, callbackUrl);
        // Only the Properties dictionary of the platform result is passed on.
        return new CustomWebAuthenticatorResult(result.Properties);
    }
}

public interface ICloseService
{
    void Quit();
}

public class CloseService : ICloseService
{
    /// <summary>
    /// When no Application is running, the null-conditional call makes this a no-op.
    /// </summary>
    public void Quit() => Application.Current?.Quit();
}
