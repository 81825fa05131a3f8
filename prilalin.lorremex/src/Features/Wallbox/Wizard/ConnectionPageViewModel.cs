using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

/// <summary>
/// Pairing step after the auto-update choice: connects to the wallbox over Bluetooth, reads its
/// firmware and configuration, brings the firmware up to the versions chosen on the auto-update
/// page, then opens the layout choice. A failed step shows its text with Retry and Cancel.
/// </summary>
public partial class ConnectionPageViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly INetworkService _networkService;
    private readonly IEvseService _evseService;
    private readonly IOtaConfigurationService _otaConfigurationService;

    [ObservableProperty] private NetworkWallboxDto _networkWallbox;
    [ObservableProperty] private string _progressText;
    [ObservableProperty] private bool _canRetry;

    private ConnectionPageDto _connectionPageDto;

    /// <summary>
    /// The network's other wallboxes, read once while the phone is still online; the layout page
    /// needs them.
    /// </summary>
    private IList<IWallboxDto> _wallboxes;

    /// <summary>
    /// Set once the update page reported success, so a wallbox whose versions still differ (for
    /// example a partial package) is not sent to the update page a second time.
    /// </summary>
    private bool _firmwareUpdated;

    public ConnectionPageViewModel(ILogger<ConnectionPageViewModel> logger, ISendMessages sender, IConnectionService connectionService,
        IBleServiceWrapper bleServiceWrapper, IWallboxRepository wallboxRepository, INetworkService networkService,
        IEvseService evseService, IOtaConfigurationService otaConfigurationService) : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
        _networkService = networkService;
        _evseService = evseService;
        _otaConfigurationService = otaConfigurationService;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        _connectionPageDto = (ConnectionPageDto)parameters;
        NetworkWallbox = _connectionPageDto.NetworkWallbox;
        HasBackButton = false;

        await RunAsync();
    }

    public override async Task OnNavigatedBack(object parameters)
    {
        // The update page hands back its DTO; a success goes on with the pairing, anything else
        // stops here with Retry offered.
        if (parameters is UpdateOtaDto updateOtaDto)
        {
            if (!updateOtaDto.IsSuccessfully)
            {
                ShowError(Localizator.Instance["PairingFirmwareUpdateFailed"]);
                return;
            }

            _firmwareUpdated = true;
            NetworkWallbox.Wallbox.WallboxAttribute.ESP32 = updateOtaDto.EspVersion;
            NetworkWallbox.Wallbox.WallboxAttribute.StmVersion = updateOtaDto.StmVersion;
            await RunAsync();
            return;
        }

        // Back from the layout choice: the wallbox is read already, Retry opens the layout choice
        // again and Cancel leaves the pairing.
        ProgressText = Localizator.Instance["PairingWallboxConnected"];
        CanRetry = true;
    }

    /// <summary>
    /// The back button is disabled on this page, so this runs only from Cancel. The auto-update
    /// page removes the maintenance lock when it shows again.
    /// </summary>
    public override async Task NavigateBack()
    {
        await Pop();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RetryBleOperation()
    {
        await RunAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel()
    {
        try
        {
            if (_bleServiceWrapper.IsConnectedTo(NetworkWallbox.Wallbox.SerialNumber))
            {
                await _bleServiceWrapper.DisconnectAsync(new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout));
            }
        }
        catch (Exception e)
        {
            // A failed disconnect does not keep the user on this page.
            _logger.LogError("{@Exception}", e);
        }

        await NavigateBack();
    }

    private async Task RunAsync()
    {
        CanRetry = false;
        var wallbox = NetworkWallbox.Wallbox;
        try
        {
            ProgressText = Localizator.Instance["DataLoading"];
            _wallboxes ??= await _networkService.GetMyWallboxInNetworkByUidAsync(NetworkWallbox.Network.Uid);

            if (!_bleServiceWrapper.IsBluetoothStateOn())
            {
                ShowError(Localizator.Instance["BleMustBeActive"]);
                return;
            }

            ProgressText = Localizator.Instance["PairingConnectingToWallbox"];
            if (!_bleServiceWrapper.IsConnectedTo(wallbox.SerialNumber))
            {
                var connection = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, wallbox.SerialNumber));
                if (connection.State != ChargerServiceState.Success)
                {
                    _logger.LogError("{@Method} {@State} {@Message}", nameof(ConnectToDevice), connection.State, connection.ErrorMessage);
                    ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                    return;
                }
            }

            ProgressText = Localizator.Instance["PairingReadingWallbox"];
            var firmware = await _bleServiceWrapper.ReadFwVersionAsync(new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout));
            if (firmware.State != ChargerServiceState.FwVersionRead || firmware.Result is null)
            {
                _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.ReadFwVersionAsync), firmware.State, firmware.ErrorMessage);
                ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                return;
            }

            var esp = firmware.Result.WallboxAttribute.ESP32;
            var stm = firmware.Result.WallboxAttribute.StmVersion;
            wallbox.WallboxAttribute.ESP32 = esp;
            wallbox.WallboxAttribute.StmVersion = stm;
            wallbox.WallboxAttribute.HwVersion = firmware.Result.WallboxAttribute.HwVersion;

            if (await NeedsFirmwareUpdate(esp, stm))
            {
                // The package was downloaded on the auto-update page; the update page flashes it
                // and comes back to OnNavigatedBack.
                await PushHelper.PushModalWallboxUpdatePage(this, UpdateOtaDto.Create(wallbox.SerialNumber, _connectionPageDto.DeviceProfileDto,
                    _connectionPageDto.EspVersion, _connectionPageDto.StmVersion));
                return;
            }

            var configuration = await _bleServiceWrapper.ReadConfigurationAsync(esp, stm, new CancellationTokenSource(BleServiceWrapperConsts.LongCancellationTokenTimeout));
            if (configuration.State != ChargerServiceState.ReadConfigurationDone || configuration.Result?.Wallbox is null)
            {
                _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.ReadConfigurationAsync), configuration.State, configuration.ErrorMessage);
                ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                return;
            }

            TakeWallboxFacts(configuration.Result.Wallbox);

            // The versions read go to the local record and, online, to the backend.
            await _evseService.UpdateEvseFirmwareVersionAsync(wallbox, stm, esp);

            ProgressText = Localizator.Instance["PairingWallboxConnected"];
            await PushHelper.PushChooseNetworkLayout(this, ChooseNetworkLayoutDto.CreateForPairing(NetworkWallbox, _wallboxes));
        }
        catch (Exception e)
        {
            // Timeouts and service failures end on the same page state as a refused connection.
            _logger.LogError("{@Exception}", e);
            ShowError(e is TimeoutException ? Localizator.Instance["WallboxNotReachable"] : Localizator.Instance["TryAgainLater"]);
        }
    }

    /// <summary>
    /// An update is due when the wallbox runs older firmware than the versions the auto-update page
    /// chose. Linux-based wallboxes update themselves online, so they never go to the update page.
    /// </summary>
    private async Task<bool> NeedsFirmwareUpdate(string esp, string stm)
    {
        if (_firmwareUpdated ||
            string.IsNullOrWhiteSpace(_connectionPageDto.EspVersion) ||
            string.IsNullOrWhiteSpace(_connectionPageDto.StmVersion) ||
            OtaHelper.IsGreaterOrEqualOtaVersion(esp, stm, _connectionPageDto.EspVersion, _connectionPageDto.StmVersion))
        {
            return false;
        }

        return !await _otaConfigurationService.IsLinux(DeviceProfileHelper.GetNameBySerialNumber(NetworkWallbox.Wallbox.SerialNumber));
    }

    /// <summary>
    /// Copies what the wallbox reports about itself; the name, the auto-update choice and the
    /// operating mode picked in the wizard stay as they are.
    /// </summary>
    private void TakeWallboxFacts(IWallboxDto read)
    {
        var attribute = NetworkWallbox.Wallbox.WallboxAttribute;
        attribute.EVSEIsThreePhase = read.WallboxAttribute.EVSEIsThreePhase;
        attribute.IsMode2On = read.WallboxAttribute.IsMode2On;
        attribute.MaxInstallationCurrent = read.WallboxAttribute.MaxInstallationCurrent;
        attribute.WifiEnabled = read.WallboxAttribute.WifiEnabled;
        attribute.WifiSSID = read.WallboxAttribute.WifiSSID;
        attribute.IsOcppMode = read.WallboxAttribute.IsOcppMode;
        attribute.OcppServer = read.WallboxAttribute.OcppServer;
        attribute.OcppId = read.WallboxAttribute.OcppId;
        if (read.WallboxAttribute.SCCLimit > 0)
        {
            attribute.SCCLimit = read.WallboxAttribute.SCCLimit;
        }
    }

    private void ShowError(string text)
    {
        ProgressText = text;
        CanRetry = true;
    }
}
