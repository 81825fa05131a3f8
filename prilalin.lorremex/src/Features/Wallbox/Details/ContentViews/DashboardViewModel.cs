using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

/// <summary>
/// The dashboard tab of the wallbox page: the state of the wallbox, the charging buttons, the
/// running session, the charging mode, the maximum charging power and the smart tariff battery
/// level. Over Bluetooth the wallbox itself gives its state, its last session and its OCPP link;
/// online the backend gives the socket's remote info and the commands the user may send. Each
/// refresh reads what is reachable and keeps the child view models, so a running one-minute
/// cable prompt survives it.
/// </summary>
public partial class DashboardViewModel : ObservableObject
{
    /// <summary>
    /// The OCPP link of a wallbox in OCPP mode, as DeviceState shows it.
    /// </summary>
    public enum EnumOcppState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly ISocketService _socketService;
    private readonly IWallboxCommandsCompatibilityService _compatibilityService;
    private readonly IOTAService _otaService;
    private readonly IDeviceProfileService _deviceProfileService;
    private readonly ILogger _logger;
    private readonly UserDto _user;
    private readonly OtaConfigurationDto _otaConfiguration;
    private ChargeSessionDto _chargeSession;
    private bool _isRefreshing;
    private bool _isRefreshPending;

    [ObservableProperty] private BaseViewModel _baseVm;
    [ObservableProperty] private IWallboxDto _wallboxDto;
    [ObservableProperty] private NetworkDto _networkDto;
    [ObservableProperty] private BleConnectionInfoDto _bleConnectionInfoDto;
    [ObservableProperty] private bool _isAdmin;
    [ObservableProperty] private bool _dashboardDisabled;
    [ObservableProperty] private DeviceStateViewModel _deviceState;
    [ObservableProperty] private ChargingButtonsViewModel _chargingButtonsViewModel;
    [ObservableProperty] private ChargingModeSegmentedControlViewModel _chargingModeSegmentedViewModel;
    [ObservableProperty] private MaxRechargePowerButtonViewModel _maxRechargePowerButtonViewModel;
    [ObservableProperty] private Sockets _socketSelected = Sockets.Primary;
    [ObservableProperty] private bool _deviceIsUnplugged = true;
    [ObservableProperty] private string _formattedInstantChargePower;
    [ObservableProperty] private string _formattedChargeEnergy;
    [ObservableProperty] private bool _ecoModeIsSmartTariff;
    [ObservableProperty] private string _chargeBatteryPercentageState;
    [ObservableProperty] private string _percentageButtonString;
    [ObservableProperty] private bool _isEcoSupported;
    [ObservableProperty] private bool _isSelfConsumptionEnabled;
    [ObservableProperty] private bool _isMaxRechargePowerManaged;

    /// <summary>
    /// Builds the child view models at once: they take the current page's view model as theirs,
    /// so this runs while the wallbox page is shown. Until the first refresh they show the state
    /// the wallbox had when last synchronised.
    /// </summary>
    public DashboardViewModel(BaseViewModel baseVm, IWallboxDto wallboxDto, NetworkDto networkDto, UserDto user,
        OtaConfigurationDto otaConfiguration, bool isAdmin, BleConnectionInfoDto bleConnectionInfoDto,
        IBleServiceWrapper bleServiceWrapper, ISocketService socketService,
        IWallboxCommandsCompatibilityService compatibilityService, IOTAService otaService,
        IDeviceProfileService deviceProfileService, ILogger logger)
    {
        BaseVm = baseVm;
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
        _user = user;
        _otaConfiguration = otaConfiguration;
        IsAdmin = isAdmin;
        BleConnectionInfoDto = bleConnectionInfoDto;
        _bleServiceWrapper = bleServiceWrapper;
        _socketService = socketService;
        _compatibilityService = compatibilityService;
        _otaService = otaService;
        _deviceProfileService = deviceProfileService;
        _logger = logger;

        FormattedInstantChargePower = new ChargeSessionDto().InstantChargePowerFmt;
        FormattedChargeEnergy = new ChargeSessionDto().ChargeEnergyFmt;
        ChargeBatteryPercentageState = "--";
        PercentageButtonString = Localizator.Instance["Update"];

        var lastKnownState = new EvseStateVerboseDto(wallboxDto.WallboxAttribute.LastStatus);
        DeviceState = new DeviceStateViewModel(false, false, lastKnownState, wallboxDto, EnumOcppState.Disconnected, null, SocketSelected);
        ChargingButtonsViewModel = new ChargingButtonsViewModel(false, wallboxDto, networkDto, bleConnectionInfoDto.IsConnected, isAdmin,
            user?.Id, lastKnownState, otaConfiguration, null, wallboxDto.WallboxAttribute.IsOcppMode, SocketSelected);
        ChargingModeSegmentedViewModel = new ChargingModeSegmentedControlViewModel(null, lastKnownState.EvseState,
            bleConnectionInfoDto.IsConnected, false, wallboxDto.WallboxAttribute.Active, networkDto, wallboxDto);
        MaxRechargePowerButtonViewModel = new MaxRechargePowerButtonViewModel(wallboxDto, networkDto, bleConnectionInfoDto, bleServiceWrapper);

        ChargingButtonsViewModel.OnConnectCableWithinOneMinuteUpdated += ChargingButtonsConnectCableWithinOneMinuteUpdated;
        ChargingButtonsViewModel.OnForceChargingButtonsDisabledUpdated += ChargingButtonsForceChargingButtonsDisabledUpdated;
        ChargingModeSegmentedViewModel.PropertyChanged += ChargingModeSegmentedPropertyChanged;
    }

    /// <summary>
    /// Reads the wallbox again and updates every part of the dashboard. Bluetooth reads run one
    /// after the other, as the wallbox answers one request at a time; a refresh asked for while
    /// one runs is done once that one ends.
    /// </summary>
    public async Task RefreshAsync()
    {
        if (_isRefreshing)
        {
            _isRefreshPending = true;
            return;
        }

        try
        {
            _isRefreshing = true;
            var isConnected = BleConnectionInfoDto.IsConnected;
            var isOnline = !BaseVm.IsOffline;
            var socketSerialNumber = WallboxDto.SocketSerialNumber(SocketSelected);

            SocketRemoteInfoDto remoteInfo = null;
            SocketCommandAuthorizationsDto authorizations = null;
            if (isOnline)
            {
                try
                {
                    remoteInfo = await _socketService.GetSocketRemoteInfoAsync(socketSerialNumber);
                    authorizations = await _socketService.GetSocketCommandAuthorizationsAsync(socketSerialNumber,
                        isConnected
                            ? ISocketApiResource.SocketCommandsCompatibilityCheckMode.BLE
                            : ISocketApiResource.SocketCommandsCompatibilityCheckMode.RPC);
                }
                catch (Exception e)
                {
                    // The backend may be unreachable while the wallbox still answers over
                    // Bluetooth, so the Bluetooth reads below still run.
                    _logger.LogError("{@Exception}", e);
                }
            }

            EvseStateVerboseDto evseState = null;
            var session = remoteInfo?.ChargeSessionDto;
            var ocppState = EnumOcppState.Connecting;
            if (isConnected)
            {
                evseState = await ReadEvseStateAsync();
                if (session is null && evseState is not null && !IsUnplugged(evseState.EvseState))
                {
                    session = await ReadLastChargeSessionAsync();
                }

                if (WallboxDto.WallboxAttribute.IsOcppMode)
                {
                    ocppState = await ReadOcppStateAsync();
                }
            }

            // Without Bluetooth the backend's view of the socket is used, and without either the
            // state the wallbox had when last synchronised.
            evseState ??= remoteInfo is not null
                ? new EvseStateVerboseDto(remoteInfo.EvseState, remoteInfo.EVSESuspensionReason, remoteInfo.EVSESystemError)
                : new EvseStateVerboseDto(WallboxDto.WallboxAttribute.LastStatus);

            _chargeSession = session;
            DashboardDisabled = !isConnected && remoteInfo is null;
            DeviceIsUnplugged = IsUnplugged(evseState.EvseState);
            FormattedInstantChargePower = (session ?? new ChargeSessionDto()).InstantChargePowerFmt;
            FormattedChargeEnergy = (session ?? new ChargeSessionDto()).ChargeEnergyFmt;
            SetBatteryPercentages(remoteInfo?.SmartTariffBatteryInfo);
            SetEcoState(authorizations);
            IsMaxRechargePowerManaged = isConnected && await _compatibilityService.CanWbManageParameter(GetOtaDto(), DeviceParameter.MaxRechargePower, _otaConfiguration);

            DeviceState.WallboxDto = WallboxDto;
            DeviceState.SocketSelected = SocketSelected;
            DeviceState.IsSectionDisabled = DashboardDisabled;
            DeviceState.ForceChargingButtonsDisabled = false;
            DeviceState.OcppState = ocppState;
            DeviceState.NextChargingSlot = FormatNextChargingSlot(remoteInfo?.NextScheduleInfo);
            DeviceState.EvseStateDto = evseState;

            ChargingButtonsViewModel.IsConnectedBle = isConnected;
            ChargingButtonsViewModel.WallboxDto = WallboxDto;
            ChargingButtonsViewModel.Socket = SocketSelected;
            ChargingButtonsViewModel.IsOcpp = WallboxDto.WallboxAttribute.IsOcppMode;
            ChargingButtonsViewModel.ForceChargingButtonsDisabled = false;
            ChargingButtonsViewModel.EvseStateDto = evseState;
            ChargingButtonsViewModel.WallboxCommandAuthorizations = authorizations;
            await ChargingButtonsViewModel.SetChargingButtonsAvailability(authorizations, remoteInfo, evseState);

            ChargingModeSegmentedViewModel.WallboxDto = WallboxDto;
            ChargingModeSegmentedViewModel.NetworkDto = NetworkDto;
            ChargingModeSegmentedViewModel.EvseState = evseState.EvseState;
            ChargingModeSegmentedViewModel.IsConnectedBle = isConnected;
            ChargingModeSegmentedViewModel.WallBoxIsActive = WallboxDto.WallboxAttribute.Active;
            ChargingModeSegmentedViewModel.DeviceAndWallboxAreOnline = isOnline && remoteInfo is { Active: true };
            ChargingModeSegmentedViewModel.WallBoxCommandAuthorizationsDto = authorizations ?? new SocketCommandAuthorizationsDto();

            MaxRechargePowerButtonViewModel.WallboxDto = WallboxDto;
            MaxRechargePowerButtonViewModel.NetworkDto = NetworkDto;
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e, showAlert: false);
        }
        finally
        {
            _isRefreshing = false;
        }

        if (_isRefreshPending)
        {
            _isRefreshPending = false;
            await RefreshAsync();
        }
    }

    /// <summary>
    /// Takes the wallbox and network as the page reloaded them, then refreshes.
    /// </summary>
    public async Task ReloadAsync(IWallboxDto wallboxDto, NetworkDto networkDto)
    {
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
        await RefreshAsync();
    }

    /// <summary>
    /// The other socket of a two-socket wallbox has its own state, session and commands.
    /// </summary>
    partial void OnSocketSelectedChanged(Sockets value)
    {
        _ = RefreshAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task StartFirmwareUpdate()
    {
        try
        {
            if (!BleConnectionInfoDto.IsConnected)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["BLENotConnected"], Localizator.Instance["Ok"]);
                return;
            }

            BaseVm.SetBusy();
            var evseState = await ReadEvseStateAsync();
            if (evseState is not null && evseState.IsCharging)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["FwUpdateWhileCharging"], Localizator.Instance["Ok"]);
                return;
            }

            var serialNumber = WallboxDto.SerialNumber;
            var esp = WallboxDto.WallboxAttribute.ESP32;
            var stm = WallboxDto.WallboxAttribute.StmVersion;
            var deviceProfile = await _deviceProfileService.GetDeviceProfileIdAsync(serialNumber);
            var newStm = await _otaService.GetUpdateableWallboxDownloadedFirmwareVersion(deviceProfile.Id, serialNumber, esp, stm);
            var newEsp = await _otaService.GetUpdateableWallboxDownloadedSoftwareVersion(deviceProfile.Id, serialNumber, esp, stm);

            if (string.IsNullOrEmpty(newStm) || string.IsNullOrEmpty(newEsp))
            {
                await OfferFirmwareDownloadAsync(serialNumber);
                return;
            }

            await PushHelper.PushModalWallboxUpdatePage(BaseVm, UpdateOtaDto.Create(serialNumber, deviceProfile, newEsp, newStm));
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e);
        }
        finally
        {
            BaseVm.SetNotBusy();
        }
    }

    /// <summary>
    /// The user tells the battery level of the car at the start of a smart tariff session; the
    /// backend plans the session from it.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenBatteryPopup()
    {
        try
        {
            var percentage = await PushHelper.ShowBatteryPercentagePopup(BaseVm);
            if (percentage is null)
            {
                return;
            }

            if (BaseVm.IsOffline)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                return;
            }

            BaseVm.SetBusy();
            var request = new SmartTariffSessionRequestDto((byte)percentage.PercentageInt, NetworkDto.Uid)
            {
                SessionId = _chargeSession?.SessionId ?? 0
            };
            await _socketService.StartSmartTariffSession(WallboxDto.SocketSerialNumber(SocketSelected), request);
            PercentageButtonString = percentage.PercentageString;
            await RefreshAsync();
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e);
        }
        finally
        {
            BaseVm.SetNotBusy();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenSessionDetailsPage()
    {
        // Without a running session there is nothing to show.
        if (_chargeSession is null)
        {
            return;
        }

        try
        {
            await PushHelper.PushSessiondDetailsPage(BaseVm, SessionDetailsDto.Create(_user, _chargeSession, WallboxDto, SocketSelected));
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e);
        }
    }

    /// <summary>
    /// No firmware is on the phone for this wallbox: when the backend has one, the user may
    /// download it now; otherwise the wallbox is up to date.
    /// </summary>
    private async Task OfferFirmwareDownloadAsync(string serialNumber)
    {
        var updates = BaseVm.IsOffline ? null : (await _otaService.GetDevicesUpdates(serialNumber))?.ToList();
        if (!updates.SafeAny(x => !x.IsAlreadyDownloaded))
        {
            await BaseViewModel.DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["NoFirmwareUpdateAvailable"], Localizator.Instance["Ok"]);
            return;
        }

        if (await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["UpdatesAvailable"],
                Localizator.Instance["UpdatesAvailable_DownloadNow"], Localizator.Instance["UpdatesAvailable_UpdateLater"]))
        {
            await PushHelper.PushOtaPage(BaseVm, DownloadOtaPageDto.Create(updates));
        }
    }

    /// <summary>
    /// Null when the wallbox does not answer, so the caller falls back to another source.
    /// </summary>
    private async Task<EvseStateVerboseDto> ReadEvseStateAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            var result = await _bleServiceWrapper.GetEvseStateVerboseAsync(cts);
            if (result.State == ChargerServiceState.EvseStateVerboseRead)
            {
                return result.Result;
            }

            _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.GetEvseStateVerboseAsync), result.State, result.ErrorMessage);
        }
        catch (TimeoutException e)
        {
            _logger.LogError("{@Exception}", e);
        }

        return null;
    }

    private async Task<ChargeSessionDto> ReadLastChargeSessionAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            var result = await _bleServiceWrapper.GetLastChargeSessionAsync(_user?.Id, cts);
            if (result.State == ChargerServiceState.ChargeSessionReaded)
            {
                return result.Result;
            }

            _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.GetLastChargeSessionAsync), result.State, result.ErrorMessage);
        }
        catch (TimeoutException e)
        {
            _logger.LogError("{@Exception}", e);
        }

        return null;
    }

    /// <summary>
    /// A link the wallbox cannot report yet counts as being set up.
    /// </summary>
    private async Task<EnumOcppState> ReadOcppStateAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            var result = await _bleServiceWrapper.GetOcppStateAsync(cts);
            if (result.State == ChargerServiceState.OcppStateRead && result.Result is not null)
            {
                return result.Result.OcppState switch
                {
                    OCPPStates.Connected => EnumOcppState.Connected,
                    OCPPStates.Disconnected => EnumOcppState.Disconnected,
                    _ => EnumOcppState.Connecting,
                };
            }
        }
        catch (TimeoutException e)
        {
            _logger.LogError("{@Exception}", e);
        }

        return EnumOcppState.Connecting;
    }

    private static bool IsUnplugged(EVSEState state) => state is EVSEState.Standby or EVSEState.Unknown;

    /// <summary>
    /// The backend reports the car's battery level during a smart tariff session: the level now,
    /// and the level the user gave at its start, which the button shows.
    /// </summary>
    private void SetBatteryPercentages(StateOfChargeResponseDto batteryInfo)
    {
        ChargeBatteryPercentageState = batteryInfo is null ? "--" : $"{batteryInfo.CurrentBatteryPercentage:0}%";
        if (batteryInfo is { InitialBatteryPercentage: > 0 })
        {
            PercentageButtonString = $"{batteryInfo.InitialBatteryPercentage:0}%";
        }
    }

    /// <summary>
    /// The charging mode section shows only when the wallbox can be moved to an eco mode; the
    /// eco information of a partly filled answer counts as missing.
    /// </summary>
    private void SetEcoState(SocketCommandAuthorizationsDto authorizations)
    {
        var eco = authorizations?.EcoCommands;
        var isComplete = eco is { IsSupported: true, SelfConsumption: not null, ScheduledCharging: not null, SmartTariff: not null };
        IsEcoSupported = isComplete && (eco.CanSelfConsumtpionBeManaged || eco.CanScheduledChargingBeManaged);
        IsSelfConsumptionEnabled = isComplete && eco.IsSelfConsumptionSelected;
        EcoModeIsSmartTariff = isComplete && eco.SmartTariff.Activated;
    }

    /// <summary>
    /// The slot in which a scheduled wallbox charges next, e.g. "Monday 22:00-06:00"; empty when
    /// the backend gives none or the wallbox is already in it.
    /// </summary>
    private static string FormatNextChargingSlot(EcoScheduleInfoDto nextSchedule)
    {
        if (nextSchedule?.Schedule is not { } schedule || nextSchedule.IsInSlot)
        {
            return null;
        }

        var day = PrilalinSettings.CurrentCulture.DateTimeFormat.GetDayName(schedule.Day);
        return $"{day} {schedule.Start:hh\\:mm}-{schedule.End:hh\\:mm}";
    }

    /// <summary>
    /// The firmware the wallbox runs, as the compatibility checks take it (as WallboxDto.GetOtaDto
    /// builds it).
    /// </summary>
    private OtaDto GetOtaDto() => new()
    {
        DeviceProfile = WallboxDto.WallboxType,
        VersionEsp = WallboxDto.WallboxAttribute.ESP32,
        VersionStm = WallboxDto.WallboxAttribute.StmVersion,
    };

    private void ChargingButtonsConnectCableWithinOneMinuteUpdated(object sender, bool isWaitingForCable)
    {
        DeviceState.ConnectCableWithinOneMinute = isWaitingForCable;
    }

    /// <summary>
    /// A command was accepted: the buttons stay locked until the new state is read.
    /// </summary>
    private async void ChargingButtonsForceChargingButtonsDisabledUpdated(object sender, EventArgs e)
    {
        DeviceState.ForceChargingButtonsDisabled = true;
        await RefreshAsync();
    }

    /// <summary>
    /// A new charging mode re-reads the authorizations in the segmented control; the eco flags of
    /// the dashboard follow them.
    /// </summary>
    private void ChargingModeSegmentedPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ChargingModeSegmentedControlViewModel.WallBoxCommandAuthorizationsDto))
        {
            SetEcoState(ChargingModeSegmentedViewModel.WallBoxCommandAuthorizationsDto);
        }
    }
}
