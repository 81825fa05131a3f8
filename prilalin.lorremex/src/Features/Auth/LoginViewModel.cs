/*
 * Drives the login page: each time the page appears it shows the app version, checks whether the
 * server is reachable, discards local in-progress maintenance and tries a silent login with
 * retries. A successful silent or interactive login runs one shared post-login sequence. That
 * sequence sets the language, warns when Bluetooth is off, scopes the cache to the current user,
 * and then either opens the privacy page or sends a message asking for the tabs. Exceptions from
 * either path go to the base class handler, and busy state brackets each attempt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.Localizations;
using Microsoft.Maui.Networking;
using Polly;
using Polly.Retry;

namespace prilalin.lorremex.Features.Auth;

public partial class LoginViewModel : BaseViewModel
{
    #region Properties

    /// <summary>
    /// Filled in InitPage as "V. " followed by the app version.
    /// </summary>
    [ObservableProperty]
    private string _appVersion = default!;

    private readonly ICacheRepository _cacheRepository;
    private readonly IBleService _bleService;
    private readonly ILanguageService _languageService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IServerConfigurationService _serverConfigurationService;
    private readonly IAuthService _authService;
    private readonly IPrivacyService _privacyService;
    private readonly ISecureStorageHelper _secureStorageHelper;
    private readonly AsyncRetryPolicy<LoginSilentResult> _retryPolicy;

    #endregion Properties

    #region "Constructors"

    public LoginViewModel(
        ICacheRepository cacheRepository,
        IAuthService authService,
        ISendMessages sender,
        IConnectionService connectionService,
        IBleService bleService,
        ILanguageService languageService,
        IMaintenanceService maintenanceService,
        IServerConfigurationService serverConfigurationService,
        ISecureStorageHelper secureStorageHelper,
        IPrivacyService privacyService) : base(sender, connectionService)
    {
        HasBackButton = false;
        _cacheRepository = cacheRepository;
        _bleService = bleService;
        _languageService = languageService;
        _maintenanceService = maintenanceService;
        _serverConfigurationService = serverConfigurationService;
        _authService = authService;
        _privacyService = privacyService;

        // Retries on any exception or a Failure result up to three more times, waiting 100, 200
        // and then 300 ms (attempt number times 100), so the service is called at most four times.
        // If the last attempt still yields Failure, that result is returned; a last exception is
        // rethrown to InitPage.
        _retryPolicy = Policy.Handle<Exception>()
            .OrResult<LoginSilentResult>(r => r == LoginSilentResult.Failure) // Also retry on specific result
            .WaitAndRetryAsync(3, times => TimeSpan.FromMilliseconds(times * 100));

        _secureStorageHelper = secureStorageHelper;
    }

    #endregion "Constructors"

    protected override async Task Appearing()
    {
        // InitPage handles its own exceptions, so the base appearing logic still runs when silent
        // login fails.
        await InitPage();
        base.Appearing();
    }

    #region Commands

    /// <summary>
    /// With concurrent executions disallowed, the generated command cannot start again until the
    /// previous run finishes, so repeated taps do not stack modal pages or login attempts.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Registration(string parameter)
    {
        await PushHelper.PushModalRegistrationPage(this);
    }


    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Login()
    {
        await InnerLoginAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenPrivacyPage()
    {
        await PushHelper.PushModalPrivacyPage(this);
    }


    #endregion Commands

    private async Task InitPage()
    {
        AppVersion = $"V. {AppVersionHelper.GetVersion()}";

        try
        {
            // Busy is cleared in finally, so an exception from any of the three steps still
            // releases the page.
            SetBusy();
            await DisconnectFromServerIfIsOffline();
            await PerformPreLoginOperations();
            await LoginSilent();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task DisconnectFromServerIfIsOffline()
    {
        // Without internet the server check is skipped and the connection state is left unchanged.
        // With internet, an unreachable server marks the connection as disconnected, which the
        // NotAuthorized branch of LoginSilent reads afterwards.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            return;

        bool isOnline = await _serverConfigurationService.IsOnline();
        if (!isOnline)
        {
            ConnectionService.DisconnectFromServer();
        }
    }

    private async Task LoginSilent()
    {
        LoginSilentResult result = await _retryPolicy.ExecuteAsync(async () => await _authService.LoginSilentAsync());

        if (result == LoginSilentResult.LoggedIn)
        {
            await PerformPostLoginOperations();
        }
        else if (result == LoginSilentResult.NotAuthorized)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["AuthSessionExpiredGoOnline"], Localizator.Instance["Retry"]);
            // The service answers NotAuthorized only while offline, so the retry runs only once the
            // connection is back, and online it ends in LoggedIn or Failure. Still offline, the user
            // stays on this page and the next appearing tries again.
            if (!ConnectionService.IsDisconnected())
            {
                await LoginSilent();
            }
        }
        else
        {
            // Reached on Failure after all retries, or on any other result. When all three tokens
            // are still stored, the user is told a logout is needed and the session is logged out.
            // If any token is missing or empty, nothing is shown and the page waits for a manual
            // login.
            var accessToken = await SecureStorage.GetAsync("AccessToken");
            var refreshToken = await SecureStorage.GetAsync("RefreshToken");
            var idToken = await SecureStorage.GetAsync("IdentityToken");

            if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken) && !string.IsNullOrEmpty(idToken))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["MustLogout"], Localizator.Instance["Retry"]);
                await _authService.LogoutAsync();
            }
        }
    }

    private void GoToShell()
    {
        // BeginInvokeOnMainThread queues the send and returns at once, so GoToShell finishes
        // before the message is delivered.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _sender.SendMessage(this, TabMessage.Create(GetType(), TabMessages.NAVIGATE_LOGIN, null));
        });
    }

    private async Task InnerLoginAsync()
    {
        try
        {
            IsBusy = true;
            // Thrown rather than returned so that ManageExceptionAsync reports the offline case
            // like any other failure.
            if (ConnectionService.IsDisconnected())
                throw new ConnectivityException();

            bool isLoggedIn = await _authService.LoginAsync();
            // A false result ends the attempt without a message, and finally still clears IsBusy.
            if (!isLoggedIn)
                return;

            IsBusy = true;
            await PerformPostLoginOperations();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task PerformPreLoginOperations()
    {
        // Runs on every appearing and before silent login, so local in-progress maintenance is
        // discarded whether or not the login then succeeds.
        await SetAllProgressToJunkMaintenance();
    }

    private async Task SetAllProgressToJunkMaintenance()
    {
        await _maintenanceService.JunkLocalAllInProgressMaintenance();
    }

    private async Task PerformPostLoginOperations()
    {
        await _languageService.SetDefaultLanguage();

        // The Bluetooth warning only informs, and the sequence continues either way.
        if (!_bleService.IsBluetoothStateOn())
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["BleMustBeActive"], Localizator.Instance["Ok"]);
        }

        // The scope is set only when none exists, from the stored user email; an existing scope is
        // kept.
        if (!_cacheRepository.ScopeExists())
        {
            var userEmail = await _secureStorageHelper.GetCurrentUserEmailAsync();
            _cacheRepository.SetScope(userEmail!);
        }

        // The privacy policy is accepted once per user and app version: until then the privacy
        // page asks for it, and its Continue opens the tabs instead of this page.
        if (!await _privacyService.HasUserAcceptedThePrivacy())
        {
            await PushHelper.PushModalPrivacyPage(this);
            return;
        }

        GoToShell();
    }
}
