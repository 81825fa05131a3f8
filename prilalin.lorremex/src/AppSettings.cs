namespace prilalin.lorremex;

/// <summary>
/// The addresses of the backend, read from the embedded appsettings.{env}.json.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Ends with '/', so the resources' relative paths such as "v3/users" resolve under it.
    /// </summary>
    public string WebApiBaseAddress { get; set; }

    public string IdentityAuthorityUrl { get; set; }
}

/// <summary>
/// One place to hear of every exception that nothing caught, on any thread or task.
/// </summary>
public static class MauiExceptions
{
    public static event UnhandledExceptionEventHandler UnhandledException;

    static MauiExceptions()
    {
        AppDomain.CurrentDomain.UnhandledException += (sender, e) => UnhandledException?.Invoke(sender, e);
        TaskScheduler.UnobservedTaskException += (sender, e) =>
            UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(e.Exception, false));
    }
}
