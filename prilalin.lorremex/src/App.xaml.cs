/*
 * Drives the app's start-up and its top-level navigation. The constructor picks the first shell
 * from a stored preference, keeps the injected services and subscribes to messenger messages.
 * Those messages swap MainPage between the sign-in and tab shells, and show alerts for
 * orchestrator errors, failed logouts and an offline server. OnStart hooks connectivity changes,
 * asks for location and then Bluetooth permission (quitting if either is refused), runs the
 * database migration and checks the server. Two static fields hold state between handlers: the
 * last network level seen, and whether permissions have been requested, which gates the
 * Bluetooth-off warning.
 */
using prilalin.lorremex.BLE;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Components.Loader;
using prilalin.lorremex.Features.Intro;
using prilalin.lorremex.PrilalinServices;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Shells;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex;

public partial class App : Application
{
    public static LoadingView LoadingView;

    /// <summary>
    /// Starts at the enum's default value and holds the last access level the connectivity handler
    /// saw, so repeated Internet notifications can be dropped.
    /// </summary>
    private static NetworkAccess _lastConnectivityStatus;
    /// <summary>
    /// Set only at the end of RequestPermissions; until then BluetoothStateChanged stays silent, so
    /// adapter changes during the start-up prompts raise no alert.
    /// </summary>
    private static bool _permissionRequested;
    private readonly ILogger<App> _logger;
    private readonly ISendMessages _sendMessages;
    private readonly IBleService _bleService;
    private readonly IAuthService _authService;
    private readonly IDownloadService _downloadService;
    private readonly IConnectionService _connectionService;
    private readonly ICloseService _closeService;
    private readonly IMigrationService _migrationService;
    private readonly IServerConfigurationService _serverConfigurationService;
    private readonly IUserService _userService;

    public App(ILogger<App> logger, ISendMessages sendMessages, IBleService bleService,
        IConnectionService connectionService, IAuthService authService,
        IServerConfigurationService serverConfigurationService, IDownloadService downloadService,
        ICloseService closeService, IMigrationService migrationService, IUserService userService)
    {
        InitializeComponent();

        // LaunchShell is static and reads only Preferences, so it can run before any service field
        // is assigned.
        MainPage = LaunchShell();

        _logger = logger;
        _sendMessages = sendMessages;
        _bleService = bleService;
        _authService = authService;
        _serverConfigurationService = serverConfigurationService;
        _connectionService = connectionService;
        _downloadService = downloadService;
        _closeService = closeService;
        _migrationService = migrationService;
        _userService = userService;

        // Subscribing comes last, after every field is set, because the handlers use these
        // services.
        SubscribeToEvents();
    }
    
    private void SubscribeToEvents()
    {
        // Only the Error value raises an alert; other orchestrator messages are ignored. The alert
        // is sent to the main thread because it touches the page.
        _sendMessages.Subscribe<OrchestratorMessage>(this, async sm =>
        {
            if (sm.Message == OrchestratorMessages.Error)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MainPage.DisplayAlert(Localizator.Instance[nameof(Localizations.ResourceKeys.OrchestratorError)],
                        Localizator.Instance[nameof(Localizations.ResourceKeys.OrchestratorErrorMessage)], "Ok");
                });
            }
        });
        // Each message builds a fresh shell and replaces the whole MainPage; values other than
        // GoToAuth and GoToIndex are ignored. This handler sets MainPage without marshaling of its
        // own.
        _sendMessages.Subscribe<TabMessage>(this, sm =>
        {
            if (sm.Message == TabMessages.GoToAuth)
            {
                MainPage = new AuthShell();
            }
            else if (sm.Message == TabMessages.GoToIndex)
            {
                MainPage = new TabsShell(_sendMessages, _userService);
            }
        });
        // The shell switches to sign-in only after LogoutAsync completes without throwing; any
        // other user message is ignored.
        _sendMessages.Subscribe<UserMessage>(this, async sm =>
        {
            if (sm.Message == UserMessages.Logout)
            {
                try
                {
                    await _authService.LogoutAsync();
                    // Back to the sign-in shell, switched on the UI thread like the other shells.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                        _sendMessages.SendMessage(this, TabMessage.Create(GetType(), TabMessages.GoToAuth)));
                }
                catch (Exception e)
                {
                    // A failed end-session keeps the tokens, so the user stays signed in on the tabs.
                    _logger.LogError("{@Exception}", e);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await MainPage.DisplayAlert(Localizator.Instance[nameof(Localizations.ResourceKeys.Error)],
                            Localizator.Instance[nameof(Localizations.ResourceKeys.TryAgainLater)],
                            Localizator.Instance[nameof(Localizations.ResourceKeys.Ok)]);
                    });
                }
            }
        });
        _sendMessages.Subscribe<NetworkMessage>(this, async sm =>
        {
            if (sm.Message == NetworkMessages.ServerIsOffline)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await MainPage.DisplayAlert(Localizator.Instance[nameof(Localizations.ResourceKeys.ServerOffline)],
                        Localizator.Instance[nameof(Localizations.ResourceKeys.ServerOfflineDetails)], "Ok");
                });
            }
        });
        // BluetoothStateChanged is only attached here, so the warning applies from construction on
        // but is held back by _permissionRequested.
        _bleService.BluetoothStateChanged +=  BluetoothStateChanged;
    }
    
    /// <summary>
    /// Warns only when the new state is Off and permissions were already requested; every other
    /// state change is ignored.
    /// </summary>
    private async void BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
    {
        if (e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off && _permissionRequested)
        {
            await MainPage.DisplayAlert(Localizator.Instance[nameof(Localizations.ResourceKeys.Warning)],
                Localizator.Instance[nameof(Localizations.ResourceKeys.BleMustBeActive)],
                Localizator.Instance[nameof(Localizations.ResourceKeys.Ok)]);
        }
    }

    /// <summary>
    ///     Handle connection change.
    /// </summary>
    /// <param name="sender">Handler.</param>
    /// <param name="e">Event data.</param>
    private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        try
        { 
            // Returns early only when both the stored and the new level are Internet. For example,
            // Internet then Internet is skipped, but None then None runs again and is rebroadcast.
            if (_lastConnectivityStatus == e.NetworkAccess && e.NetworkAccess == NetworkAccess.Internet)
            {
                return;
            }
            
            // Stored before any await, so an event arriving during the download compares against
            // this one.
            _lastConnectivityStatus = e.NetworkAccess;
            
            // Tests the current Connectivity.NetworkAccess rather than the event's value; for
            // anything other than Internet it goes straight to the broadcast.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //If the server is not reachable then disconnect from it
                await DisconnectFromServerIfIsOffline();
                //Check if data can be downloaded
                var isDownloadOk = await TryDownloadAsync();
                // When the download fails, the alert shows and the method returns without
                // broadcasting. The stored level is already Internet, so a following Internet
                // event is skipped by the check above.
                if (!isDownloadOk)
                {
                    await MainPage.DisplayAlert(Localizator.Instance[nameof(Localizations.ResourceKeys.Warning)],
                        Localizator.Instance[nameof(Localizations.ResourceKeys.InternetRequired)],
                        Localizator.Instance[nameof(Localizations.ResourceKeys.Ok)]);
                    return;
                }
            }
            
            // Passes the original event args on with StateHasChanged, both for non-Internet levels
            // and after a successful download.
            _sendMessages.SendMessage<NetworkMessage<ConnectivityChangedEventArgs>>(this, 
                NetworkMessage<ConnectivityChangedEventArgs>.Create(GetType(), e, NetworkMessages.StateHasChanged));
        }
        catch (Exception e2)
        {
            // Failures here are only logged; the user sees no alert from this handler.
            _logger.LogError("{@Exception}", e2);
        }
    }
    
    /// <summary>
    ///     Disconnect from server if internet is available but the server is offline
    /// </summary>
    private async Task DisconnectFromServerIfIsOffline()
    {
        // OnStart calls this without its own network check, so the guard keeps the server probe
        // from running offline.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return;
        }

        var isOffline = !await _serverConfigurationService.IsOnline();
        if (isOffline)
        {
            // Only an offline result disconnects; an online server leaves the connection as it is.
            _connectionService.DisconnectFromServer();
        }
    }
    
    //check if could download
    private async Task<bool> TryDownloadAsync()
    {
        try
        {
            //check if user is logged
            var isLogged = await SecureStorage.GetAsync("IdentityToken") != null;
            if (isLogged)
            {
                await _downloadService.DownloadAllAsync(DownloadTrigger.UserAccess, "");
            }
        }
        catch (Exception)
        {
            // Any exception, from secure storage or from the download, turns into false, and the
            // caller then shows the internet-required warning.
            return false;
        }
        return true;
    }

    protected override async void OnStart()
    {
        try
        {
            // Attached before the awaited steps, so connectivity changes during the permission
            // prompts are already handled.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // Order matters: permissions, then migration, then the server check. If an earlier
            // step throws, the later steps are skipped and the catch shows the error alert.
            await RequestPermissions();
            await InitDatabase();

            await DisconnectFromServerIfIsOffline();
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            await Current.MainPage.DisplayAlert(
                Localizator.Instance[nameof(Localizations.ResourceKeys.Error)],
                Localizator.Instance[nameof(Localizations.ResourceKeys.TryAgainLater)],
                Localizator.Instance[nameof(Localizations.ResourceKeys.Ok)]);
        }
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }

    /// <summary>
    ///     Launch the correct shell based on whether the intro was skipped.
    /// </summary>
    private static Shell LaunchShell()
    {
        // Defaults to false when the key was never written, so a first launch shows the intro
        // shell.
        var introIsSkipped = Preferences.Get(IntroViewModel.IntroSkippedKey, false);
        if (introIsSkipped)
        {
            return new AuthShell();
        }
        return new IntroShell();
    }
    
    /// <summary>
    ///     Request localization permission.
    /// </summary>
    private static async Task<PermissionStatus> RequestLocationWhenInUsePermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        // On iOS an already-denied status is returned as is, without calling RequestAsync; on
        // other platforms the request is made again.
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return status;
        }
        Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();
        
        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        return status;
    }
    
    /// <summary>
    ///     Request Bluetooth permission.
    /// </summary>
    private static async Task<PermissionStatus> RequestBluetoothPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return status;
        }
        Permissions.ShouldShowRationale<Permissions.Bluetooth>();
        
        status = await Permissions.RequestAsync<Permissions.Bluetooth>();
        return status;
    }
    
    /// <summary>
    ///     Request permissions and handle bluetooth enabling.
    /// </summary>
    private async Task RequestPermissions()
    {
        PermissionStatus status;
        status = await RequestLocationWhenInUsePermission();
        // The || short-circuits, so Bluetooth is asked for only when location is granted. For
        // example, location Denied leads straight to the alert and Quit, and Bluetooth is never
        // requested.
        if (status != PermissionStatus.Granted || await RequestBluetoothPermission() != PermissionStatus.Granted)
        {
            // Notify the user to turn on the permissions
            await Current.MainPage.DisplayAlert(
                Localizator.Instance[nameof(Localizations.ResourceKeys.Warning)], 
                Localizator.Instance[nameof(Localizations.ResourceKeys.PermissionDenied)], 
                Localizator.Instance[nameof(Localizations.ResourceKeys.Ok)]);
            // Awaited alert first, so the message is dismissed before the quit call.
            _closeService.Quit();
        }
        // Reached whatever the outcome, unless Quit ends the process first.
        _permissionRequested = true;
    }
    
    /// <summary>
    ///     Initialize local database.
    /// </summary>
    private async Task InitDatabase()
    {
        // Runs after permissions and before the server check, both awaited in sequence in OnStart.
        await _migrationService.Migrate();
    }
}
