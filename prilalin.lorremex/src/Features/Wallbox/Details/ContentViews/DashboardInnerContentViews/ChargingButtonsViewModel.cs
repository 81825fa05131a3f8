/*
 * Drives the start, stop and resume charging buttons of one wallbox socket and sends those
 * commands to the wallbox. SetChargingButtonsAvailability first records the session id and then
 * sets each button's visibility and manual-enable flags through one of three paths: by
 * authorization when a session exists, by verbose EVSE state, or by plain EVSE state. The Can*
 * properties combine these flags with a forced-disable flag and, for stop and resume, a non-zero
 * session id. Each command re-checks its Can* property, sends over BLE or RPC, and turns the reply
 * into an alert or disabled buttons plus events for the hosting view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class ChargingButtonsViewModel : ObservableObject
{
    /// <summary>
    /// Used for commands only while IsConnectedBle is true; otherwise the same command goes through
    /// _rpcService.
    /// </summary>
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IRpcService _rpcService;
    private readonly ILogger<ChargingButtonsViewModel> _logger;
    /// <summary>
    /// Decides per command whether the BLE command may be enabled, given the socket, wallbox,
    /// session id and OTA configuration.
    /// </summary>
    private readonly IWallboxCommandsCompatibilityService _deviceCommandsCompatibilityService;
    /// <summary>
    /// A master switch: while true, all three Can* properties are false whatever the other flags
    /// say, and changing it re-notifies all three.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPlayCharging), nameof(CanStopCharging), nameof(CanStartCharging))]
    private bool _forceChargingButtonsDisabled;
    /// <summary>
    /// Each Can* property needs both the manual flag and the visibility flag. A button that is
    /// shown but whose manual flag is false therefore stays disabled.
    /// </summary>
    public bool CanStartCharging => CanManualStart && IsStartChargingVisible && !ForceChargingButtonsDisabled;
    /// <summary>
    /// Stop and resume also need a session. With CurrentSessionId at 0 they stay false even when
    /// the other flags are true.
    /// </summary>
    public bool CanStopCharging => CanManualStop && IsStopChargingVisible && !ForceChargingButtonsDisabled && CurrentSessionId != 0;
    public bool CanPlayCharging => CanManualPlay && IsPlayChargingVisible && !ForceChargingButtonsDisabled && CurrentSessionId != 0;
    /// <summary>
    /// Setting this to true resets the buttons through OnIsOcppChanged. Setting it to false changes
    /// nothing.
    /// </summary>
    [ObservableProperty] private bool _isOcpp;
    [ObservableProperty] private Sockets _socket;
    [ObservableProperty] private IWallboxDto _wallboxDto;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStartCharging))]
    private bool _isStartChargingVisible;
    [ObservableProperty] private EvseStateVerboseDto _evseStateDto;
    /// <summary>
    /// Set from the remote charge session, or 0 when there is none. It is passed to the BLE stop
    /// and resume commands and to the compatibility checks.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStopCharging), nameof(CanPlayCharging))]
    private long _currentSessionId;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStopCharging))]
    private bool _isStopChargingVisible;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPlayCharging))]
    private bool _isPlayChargingVisible;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStartCharging))]
    private bool _canManualStart;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStopCharging))]
    private bool _canManualStop;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPlayCharging))]
    private bool _canManualPlay;

    /// <summary>
    /// A plain field, not an observable property. Changing it raises no notification; it is only
    /// read when a command runs, to pick BLE or RPC.
    /// </summary>
    public bool IsConnectedBle;
    private readonly NetworkDto _networkDto;
    private readonly bool _isAdmin;
    private readonly string _userId;
    private readonly OtaConfigurationDto _otaConfiguration;
    /// <summary>
    /// Read by the start command: its EcoCommands.IsStandardSelected value decides whether the
    /// locked-wallbox eco warning is shown.
    /// </summary>
    [ObservableProperty] private SocketCommandAuthorizationsDto _wallboxCommandAuthorizations;
    /// <summary>
    /// Holds the most recent one-minute cable timer created by StartConnectCableTimer.
    /// </summary>
    private IDispatcherTimer _timerConnectCableWithinOneMinute;

    /// <summary>
    /// Field initializers run before the constructor body, so this reads the page current at
    /// construction time. The explicit cast throws InvalidCastException if that page's binding
    /// context is a different type.
    /// </summary>
    private readonly BaseViewModel _baseVm = (BaseViewModel)Shell.Current.CurrentPage.BindingContext;
    /// <summary>
    /// Raised with null event args just before the locked-wallbox eco warning appears in the start
    /// flow.
    /// </summary>
    public event EventHandler OnOfflineAlertUpdated;
    /// <summary>
    /// Carries true when an accepted start opens the one-minute cable window, and false when that
    /// window's timer fires.
    /// </summary>
    public event EventHandler<bool> OnConnectCableWithinOneMinuteUpdated;
    /// <summary>
    /// Raised with null event args after the wallbox accepts a start, resume or stop command.
    /// </summary>
    public event EventHandler OnForceChargingButtonsDisabledUpdated;
    /// <summary>
    /// Copies the initial state and resolves its services from the application's service provider.
    /// The null-forgiving operators assume each service is registered.
    /// </summary>
    public ChargingButtonsViewModel(bool forceChargingButtonsDisabled, IWallboxDto wallboxDto, NetworkDto networkDto, bool isConnectedBle, bool isAdmin, string userId, EvseStateVerboseDto evseState, OtaConfigurationDto otaConfiguration, SocketCommandAuthorizationsDto wallboxCommandAuthorizations, bool isOcpp, Sockets socket)
    {
        ForceChargingButtonsDisabled = forceChargingButtonsDisabled;
        WallboxDto = wallboxDto;
        EvseStateDto = evseState;
        WallboxCommandAuthorizations = wallboxCommandAuthorizations;
        _networkDto = networkDto;
        IsConnectedBle = isConnectedBle;
        _isAdmin = isAdmin;
        _userId = userId;
        _otaConfiguration = otaConfiguration;

        _rpcService = IPlatformApplication.Current!.Services.GetService<IRpcService>()!;
        _bleServiceWrapper = IPlatformApplication.Current.Services.GetService<IBleServiceWrapper>()!;
        _deviceCommandsCompatibilityService = IPlatformApplication.Current.Services.GetService<IWallboxCommandsCompatibilityService>()!;

        _logger = IPlatformApplication.Current.Services.GetService<ILogger<ChargingButtonsViewModel>>()!;

        // IsOcpp is assigned after the other state. Because the backing field starts false,
        // passing true fires OnIsOcppChanged here and resets the buttons to their default state.
        IsOcpp = isOcpp;
        Socket = socket;
    }


    /// <summary>
    /// The fallback layout: only Start is shown, and it is disabled because every manual flag is
    /// cleared. CanStartCharging is therefore false until a later availability update enables it.
    /// </summary>
    private void SetDefaultButtonsVisibility()
    {
        IsStartChargingVisible = true;
        IsPlayChargingVisible = false;
        IsStopChargingVisible = false;
        DisableAllChargingButtons();
    }

    /// <summary>
    /// With concurrent executions disallowed, the generated command reports it cannot execute while
    /// a run is in progress, so repeated taps do not send the command twice.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task StartChargingAsync()
    {
        try
        {
            // The inner method already catches its own exceptions. This outer catch only sees what
            // escapes it, including a failure inside the inner handler itself.
            await InnerStartAsync();
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }
    private async Task InnerStartAsync()
    {
        try
        {
            // Re-checks the button state at run time, because it may have changed since the
            // command was bound. The resulting exception is caught below and also clears
            // CanManualStart.
            if (!CanStartCharging) throw new InvalidOperationException();

            // The warning applies only when the wallbox is inactive, the eco mode is CtRel or
            // CtAbs, standard eco is not selected and autostart is off. After the alert the start
            // is still sent.
            if (!WallboxDto.WallboxAttribute.Active)
            {
                if (_networkDto.NetworkAttributeDto.EcoModeType is EcoModeType.CtRel or EcoModeType.CtAbs)
                {
                    if (!WallboxCommandAuthorizations.EcoCommands.IsStandardSelected && !WallboxDto.WallboxAttribute.Autostart)
                    {
                        OnOfflineAlertUpdated?.Invoke(this, null);
                        await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                            Localizator.Instance["NonOptimizedChargeInProgressDueToWallBoxLocked"],
                            Localizator.Instance["Ok"]);
                    }
                }
            }

            ChargerServiceState resultCode;
            if (IsConnectedBle)
            {
                // The BLE start is sent as an unlock for the current user. The token source
                // cancels after the default BLE timeout.
                var unlockResult =
                    await _bleServiceWrapper.UnlockWithUserAsync(_userId,
                        new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout));

                resultCode = unlockResult.State;
            }
            else
            {
                try
                {
                    // RPC addresses the wallbox by the serial number of the selected socket.
                    resultCode = await _rpcService.StartChargeAsync(WallboxDto.SocketSerialNumber(Socket));
                }
                catch (TaskCanceledException)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["WallboxNotReachable"],
                        Localizator.Instance["Ok"]);
                    return;
                }
            }

            switch (resultCode)
            {
                case ChargerServiceState.WrongUserID:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["ErrorWrongUserID"],
                        Localizator.Instance["Ok"]);
                    break;
                // DisabledByConfigApi falls through and is handled the same way as an accepted
                // start.
                case ChargerServiceState.DisabledByConfigApi:
                // The backend answers an accepted start with ChargingStarted.
                case ChargerServiceState.ChargingStarted:
                    // After an accepted start, all buttons are locked and the host is told. It is
                    // then up to a later availability update to re-enable them.
                    DisableAllChargingButtons();
                    OnForceChargingButtonsDisabledUpdated?.Invoke(this, null);
                    StartConnectCableTimer();
                    break;
                case ChargerServiceState.ChargeSessionOngoing:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["DashboardErrorChargeSessionOngoing"],
                        Localizator.Instance["Ok"]);
                    break;
                case ChargerServiceState.Timeout:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["Timeout"],
                        Localizator.Instance["Ok"]);
                    break;
                case ChargerServiceState.WallboxNotReachable:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["WallboxNotReachable"],
                        Localizator.Instance["Ok"]);
                    break;
                default:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["UnlockGenericError"],
                        Localizator.Instance["Ok"]);
                    break;
            }
        }
        catch (InvalidOperationException)
        {
            CanManualStart = false;
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }

    /// <summary>
    /// Example: a start accepted at t=0 raises true at once and false at t=60 s. Because
    /// IsRepeating is false, the timer fires only once.
    /// </summary>
    private void StartConnectCableTimer()
    {
        OnConnectCableWithinOneMinuteUpdated?.Invoke(this, true);
        // Each call creates a new dispatcher timer and replaces the field's reference.
        _timerConnectCableWithinOneMinute = Application.Current!.Dispatcher.CreateTimer();
        _timerConnectCableWithinOneMinute.Interval = TimeSpan.FromSeconds(60);
        _timerConnectCableWithinOneMinute.IsRepeating = false;
        _timerConnectCableWithinOneMinute.Tick += (s, e) =>
        {
            // The false notification is marshalled to the main thread so that UI handlers can run
            // on it.
            MainThread.BeginInvokeOnMainThread(() => { OnConnectCableWithinOneMinuteUpdated?.Invoke(this, false); });
        };
        _timerConnectCableWithinOneMinute.Start();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task PlayChargingAsync()
    {
        try
        {
            await InnerPlayAsync();
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }
    /// <summary>
    /// Follows the same path as the start flow, but there is no eco warning, BLE sends the session
    /// id and admin flag, and a refused guard goes to the generic handler instead of clearing a
    /// flag.
    /// </summary>
    private async Task InnerPlayAsync()
    {
        try
        {
            // This needs a non-zero CurrentSessionId, so a resume is never sent without a session.
            if (!CanPlayCharging) throw new InvalidOperationException();

            ChargerServiceState resultCode;
            if (IsConnectedBle)
            {
                var playResult = await _bleServiceWrapper.PlayAsync(_userId, _isAdmin, CurrentSessionId,
                    new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout));
                resultCode = playResult.State;
            }
            else
            {
                try
                {
                    resultCode = await _rpcService.PlayChargeAsync(WallboxDto.SocketSerialNumber(Socket));
                }
                catch (TaskCanceledException)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["WallboxNotReachable"],
                        Localizator.Instance["Ok"]);
                    return;
                }
            }

            switch (resultCode)
            {
                case ChargerServiceState.WrongUserID:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["ErrorWrongUserID"],
                        Localizator.Instance["Ok"]);
                    break;
                case ChargerServiceState.ChargeSessionOngoing:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["DashboardErrorChargeSessionOngoing"],
                        Localizator.Instance["Ok"]);
                    break;
                // Muted falls through and is handled the same way as ConfigUpdated.
                case ChargerServiceState.Muted:
                // The backend answers an accepted resume with ConfigUpdated.
                case ChargerServiceState.ConfigUpdated:
                    {
                        // After an accepted resume, the buttons stay locked until the next
                        // availability update re-enables them.
                        DisableAllChargingButtons();
                        OnForceChargingButtonsDisabledUpdated?.Invoke(this, null);
                        break;
                    }
                // Any other state, including Timeout or WallboxNotReachable, gives the generic
                // try-again alert.
                default:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["TryAgainLater"],
                        Localizator.Instance["Ok"]);
                    break;
            }
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task StopChargingAsync()
    {
        try
        {
            await InnerStopAsync();
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }
    /// <summary>
    /// Mirrors the resume flow with the stop command. Its guard also needs a non-zero session id
    /// and a visible Stop button.
    /// </summary>
    private async Task InnerStopAsync()
    {
        try
        {
            if (!CanStopCharging) throw new InvalidOperationException();

            ChargerServiceState resultCode;
            if (IsConnectedBle)
            {
                var stopResult = await _bleServiceWrapper.StopAsync(_userId, _isAdmin, CurrentSessionId,
                    new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout));
                resultCode = stopResult.State;
            }
            else
            {
                try
                {
                    resultCode = await _rpcService.StopChargeAsync(WallboxDto.SocketSerialNumber(Socket));
                }
                catch (TaskCanceledException)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["WallboxNotReachable"],
                        Localizator.Instance["Ok"]);
                    return;
                }
            }

            switch (resultCode)
            {
                case ChargerServiceState.WrongUserID:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["ErrorWrongUserID"],
                        Localizator.Instance["Ok"]);
                    break;
                case ChargerServiceState.ChargeSessionOngoing:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["DashboardErrorChargeSessionOngoing"],
                        Localizator.Instance["Ok"]);
                    break;
                // Unmuted falls through and is handled the same way as ChargingStopped.
                case ChargerServiceState.Unmuted:
                // The backend answers an accepted stop with ChargingStopped.
                case ChargerServiceState.ChargingStopped:
                    {
                        // Here the event is raised before the buttons are cleared, the reverse of
                        // the start and resume flows.
                        OnForceChargingButtonsDisabledUpdated?.Invoke(this, null);
                        DisableAllChargingButtons();
                        break;
                    }
                default:
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Info"],
                        Localizator.Instance["TryAgainLater"],
                        Localizator.Instance["Ok"]);
                    break;
            }
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
    }

    /// <summary>
    /// Only the manual flags are cleared, so visibility is kept. Through the property
    /// notifications, all three Can* properties become false.
    /// </summary>
    private void DisableAllChargingButtons()
    {
        CanManualStart = false;
        CanManualPlay = false;
        CanManualStop = false;
    }
    /// <summary>
    /// Used when a charge session exists. The authorization offered by the backend picks the
    /// layout, and the EVSE state refines it. A null authorization returns early and keeps the
    /// current flags.
    /// </summary>
    private void SetChargingButtonsAvailabilityByAuth(SocketCommandAuthorizationsDto? commandAuthorizations,
        EvseStateDto? bleState = null)
    {
        if (commandAuthorizations == null) return;

        // Cases are tested in order, so the guarded None cases must come before the plain None
        // case, and the guarded Start case before the plain Start case.
        switch (commandAuthorizations.AvailableChargeCommand)
        {
            // None while charging: Stop is shown but disabled. Any EvseStateDto matches this
            // pattern; it need not be the verbose type.
            case RemoteCommandAuthorization.None when bleState is { EvseState: EVSEState.Charging }:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 1");

                    IsStartChargingVisible = false;
                    IsStopChargingVisible = true;
                    IsPlayChargingVisible = false;

                    DisableAllChargingButtons();

                    break;
                }
            case RemoteCommandAuthorization.Stop:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 2");

                    // Only the verbose type carries the suspension reason, so a plain EvseStateDto
                    // never counts as suspended by temperature.
                    var isSuspendedByTemperature = bleState is EvseStateVerboseDto
                    {
                        EvseState: EVSEState.Abort,
                        EVSEChargeSuspReason: EVSEChargeSuspReason.TemperatureHigh
                    };

                    IsStartChargingVisible = false;
                    // Example: Stop authorized during a high-temperature abort. Play is shown, but
                    // CanManualPlay is false and Stop is hidden, so neither CanPlayCharging nor
                    // CanStopCharging is true.
                    IsStopChargingVisible = !isSuspendedByTemperature;
                    IsPlayChargingVisible = isSuspendedByTemperature;
                    CanManualStop = true;
                    CanManualStart = false;
                    CanManualPlay = false;
                    break;
                }
            // None during a high-temperature abort: Play is shown but disabled.
            case RemoteCommandAuthorization.None when bleState is EvseStateVerboseDto
                {
                    EvseState: EVSEState.Abort,
                    EVSEChargeSuspReason: EVSEChargeSuspReason.TemperatureHigh
                }:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 3");

                    IsStartChargingVisible = false;
                    IsStopChargingVisible = false;
                    IsPlayChargingVisible = true;

                    DisableAllChargingButtons();

                    break;
                }
            case RemoteCommandAuthorization.Play:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 4");

                    // Even when resume is authorized, an EVSE that is already charging shows a
                    // disabled Stop button instead of Play.
                    if (bleState?.EvseState == EVSEState.Charging)
                    {
                        IsStartChargingVisible = false;
                        IsStopChargingVisible = true;
                        IsPlayChargingVisible = false;

                        DisableAllChargingButtons();

                        break;
                    }

                    IsStartChargingVisible = false;
                    IsStopChargingVisible = false;
                    IsPlayChargingVisible = true;
                    CanManualPlay = true;
                    CanManualStart = false;
                    CanManualStop = false;
                    break;
                }
            // Reaches every None that no guarded None case matched, and Start while the EVSE is
            // suspended, aborted or charging. All of these fall back to the default layout.
            case RemoteCommandAuthorization.None:
            case RemoteCommandAuthorization.Start
                when bleState is { EvseState: EVSEState.Suspended or EVSEState.Abort or EVSEState.Charging }:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                    {
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 5 commandAuthorization = " +
                                         commandAuthorizations.AvailableChargeCommand);
                        if (bleState != null)
                            _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 5 bleState.EvseState = " +
                                             bleState.EvseState);
                    }

                    // Default behavior
                    SetDefaultButtonsVisibility();

                    break;
                }
            // Start is enabled only when authorized and the EVSE is not suspended, aborted or
            // charging. A null bleState also lands here.
            case RemoteCommandAuthorization.Start:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 6");

                    IsStartChargingVisible = true;
                    IsStopChargingVisible = false;
                    IsPlayChargingVisible = false;
                    CanManualStart = true;
                    CanManualStop = false;
                    CanManualPlay = false;
                    break;
                }
            default:
                if (_logger.IsEnabled(LogLevel.Debug))
                    _logger.LogDebug("SetChargingButtonsAvailabilityByAuth 7");

                // Any other authorization value throws. SetChargingButtonsAvailability does not
                // catch it, so it propagates to the caller.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The public entry point for refreshing the buttons. It takes the first matching path:
    /// authorization when a session exists, then the verbose state, then the plain state.
    /// Authorization is consulted only when there is a session.
    /// </summary>
    public async Task SetChargingButtonsAvailability(SocketCommandAuthorizationsDto wallBoxCommandAuthorizationsDto, SocketRemoteInfoDto socketRemoteInfoDto,
        EvseStateDto bleState)
    {
        // The session id is set first, because the Can* properties and the compatibility checks
        // below read it.
        CurrentSessionId = socketRemoteInfoDto?.ChargeSessionDto != null
            ? socketRemoteInfoDto.ChargeSessionDto.SessionId
            : 0;

        if (socketRemoteInfoDto?.ChargeSessionDto != null)
        {
            // With a session but no authorization, nothing is recomputed and the previous flags
            // stay.
            if (wallBoxCommandAuthorizationsDto != null)
                SetChargingButtonsAvailabilityByAuth(wallBoxCommandAuthorizationsDto, bleState);
        }
        else if (bleState is EvseStateVerboseDto verbose)
        {
            // This path runs only without a session, so CurrentSessionId is 0 here. Stop and
            // resume therefore cannot become enabled through it; only Start can.
            await SetChargingButtonsAvailabilityByVerbose(verbose);

            return;
        }
        else
        {
            // CurrentSessionId is also 0 here. Example: with state Charging, CanManualStop may
            // come back true, yet CanStopCharging stays false. States with no case leave every
            // flag unchanged.
            switch (bleState.EvseState)
            {
                case EVSEState.Charging:
                    {
                        if (_logger.IsEnabled(LogLevel.Debug))
                            _logger.LogDebug("SetChargingButtonsAvailability 1");

                        IsStartChargingVisible = false;
                        IsStopChargingVisible = true;
                        IsPlayChargingVisible = false;
                        // Visibility is set before this await, so Stop appears first and its
                        // manual flag follows once the compatibility check returns.
                        CanManualStop = await _deviceCommandsCompatibilityService.CanExecuteBleCommand(Socket, WallboxDto,
                            DeviceCommand.StopCharge, CurrentSessionId, _otaConfiguration);
                        CanManualStart = false;
                        CanManualPlay = false;
                        break;
                    }
                case EVSEState.StandBy:
                case EVSEState.Abort:
                case EVSEState.ChargingEnded:
                case EVSEState.EndCharge:
                    {
                        if (_logger.IsEnabled(LogLevel.Debug))
                            _logger.LogDebug("SetChargingButtonsAvailability 2");

                        IsStartChargingVisible = true;
                        IsStopChargingVisible = false;
                        IsPlayChargingVisible = false;
                        CanManualStop = false;
                        CanManualPlay = false;
                        CanManualStart = await _deviceCommandsCompatibilityService.CanExecuteBleCommand(Socket, WallboxDto,
                            DeviceCommand.StartCharging, CurrentSessionId, _otaConfiguration);
                        break;
                    }
                case EVSEState.Suspended:
                case EVSEState.DetectionGFCI:
                    {
                        if (_logger.IsEnabled(LogLevel.Debug))
                            _logger.LogDebug("SetChargingButtonsAvailability 3");

                        // Suspended and GFCI detection use the default layout: only Start is
                        // shown, and it is disabled.
                        SetDefaultButtonsVisibility();
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// The visibility flags change at once, while the Can* flags are set only after the
    /// compatibility check completes.
    /// </summary>
    private async Task SetChargingButtonsAvailabilityByVerbose(EvseStateVerboseDto verbose)
    {
        // Guarded Abort cases come first: a high-temperature abort offers resume, a control-pilot
        // abort gets the default layout, and any other Abort is treated like StandBy. States not
        // listed leave the flags unchanged.
        switch (verbose.EvseState)
        {
            case EVSEState.Charging:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByVerbose 1");

                    IsStartChargingVisible = false;
                    IsStopChargingVisible = true;
                    IsPlayChargingVisible = false;
                    CanManualStop = await _deviceCommandsCompatibilityService.CanExecuteBleCommand(Socket, WallboxDto,
                        DeviceCommand.StopCharge, CurrentSessionId, _otaConfiguration);
                    CanManualStart = false;
                    CanManualPlay = false;
                    break;
                }
            case EVSEState.Suspended:
            case EVSEState.DetectionGFCI:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByVerbose 2");

                    SetDefaultButtonsVisibility();
                    break;
                }
            case EVSEState.Abort
                when verbose.EVSEChargeSuspReason == EVSEChargeSuspReason.TemperatureHigh:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByVerbose 3");

                    IsStartChargingVisible = false;
                    IsStopChargingVisible = false;
                    IsPlayChargingVisible = true;
                    CanManualStop = false;
                    // Play is shown at once. Because CurrentSessionId is 0 on this path,
                    // CanPlayCharging stays false even if the check allows the command.
                    CanManualPlay = await _deviceCommandsCompatibilityService.CanExecuteBleCommand(Socket, WallboxDto,
                        DeviceCommand.PlayCharge, CurrentSessionId, _otaConfiguration);
                    CanManualStart = false;
                    break;
                }
            case EVSEState.Abort
                when verbose.EVSEChargeSuspReason == EVSEChargeSuspReason.ControlPilotAbort:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByVerbose 4");

                    SetDefaultButtonsVisibility();
                    break;
                }
            case EVSEState.StandBy:
            case EVSEState.Abort:
            case EVSEState.ChargingEnded:
            case EVSEState.EndCharge:
                {
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug("SetChargingButtonsAvailabilityByVerbose 5");

                    IsStartChargingVisible = true;
                    IsStopChargingVisible = false;
                    IsPlayChargingVisible = false;
                    CanManualStop = false;
                    CanManualPlay = false;
                    // Start is the only button this method can enable. That happens when the
                    // compatibility check allows starting.
                    CanManualStart = await _deviceCommandsCompatibilityService.CanExecuteBleCommand(Socket,
                        WallboxDto,
                        DeviceCommand.StartCharging,
                        CurrentSessionId, _otaConfiguration);
                    break;
                }
        }
    }
    /// <summary>
    /// Called by the generated IsOcpp setter only when the value actually changes. A change to true
    /// forces the default layout; a change to false leaves the current flags as they are.
    /// </summary>
    partial void OnIsOcppChanged(bool value)
    {
        if (value)
        {
            SetDefaultButtonsVisibility();
        }
    }
}
