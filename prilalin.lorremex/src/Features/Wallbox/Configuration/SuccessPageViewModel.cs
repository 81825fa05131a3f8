using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

/// <summary>
/// The last step of every configuration change: the change is applied to the wallbox and then
/// saved. Wallboxes configured by remote command (multi-socket ones, or a step that names a
/// command) get it through the backend; the others over Bluetooth through the handler chain,
/// which also saves the wallbox and network, finalizes or deletes the maintenance, and in offline
/// mode stops after the Bluetooth write. A failed step shows its text with Retry and Cancel; both
/// writes are idempotent, so Retry starts over.
/// </summary>
public partial class SuccessPageViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IWallboxService _wallboxService;
    private readonly IEvseService _evseService;
    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IRpcService _rpcService;
    private readonly IOTAService _otaService;
    private readonly ICpoService _cpoService;

    private SuccessPageDto _successPageDto;
    private bool _isWrittenOnWallbox;

    [ObservableProperty] private IWallboxDto _wallboxDto;
    [ObservableProperty] private NetworkDto _networkDto;
    [ObservableProperty] private string _progressText;
    [ObservableProperty] private bool _canRetry;

    public SuccessPageViewModel(ILogger<SuccessPageViewModel> logger, ISendMessages sender, IConnectionService connectionService,
        IBleServiceWrapper bleServiceWrapper, IWallboxRepository wallboxRepository, IWallboxService wallboxService,
        IEvseService evseService, INetworkService networkService, IMaintenanceService maintenanceService,
        IRpcService rpcService, IOTAService otaService, ICpoService cpoService)
        : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
        _wallboxService = wallboxService;
        _evseService = evseService;
        _networkService = networkService;
        _maintenanceService = maintenanceService;
        _rpcService = rpcService;
        _otaService = otaService;
        _cpoService = cpoService;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        _successPageDto = (SuccessPageDto)parameters;
        WallboxDto = _successPageDto.Wallbox;
        NetworkDto = _successPageDto.Network;
        HasBackButton = false;

        await ApplyAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RetryBleOperation()
    {
        await ApplyAsync();
    }

    /// <summary>
    /// Leaves the change. A maintenance opened for it is released when nothing reached the
    /// wallbox; once the wallbox holds the change, it is kept on the phone and uploaded later.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel()
    {
        try
        {
            if (_isWrittenOnWallbox)
            {
                await _wallboxService.InsertLocalWallboxToUpload(WallboxDto);
            }
            else if (_successPageDto.Maintenance)
            {
                await _maintenanceService.JunkLocalMaintenanceAsync(NetworkDto);
                if (!IsOffline)
                {
                    await _maintenanceService.DeleteMaintenanceAsync(NetworkDto.Uid);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
        }

        await BackToDashboardPage(GetType());
    }

    private async Task ApplyAsync()
    {
        CanRetry = false;
        try
        {
            var command = GetRpcCommand();
            var applied = command != DeviceCommand.None
                ? await ApplyByRemoteCommandAsync(command)
                : await ApplyOverBluetoothAsync();
            if (!applied)
            {
                return;
            }

            // Offline, the wallbox holds the change and the phone keeps it until it is online.
            if (_successPageDto.OffineMode)
            {
                await _wallboxService.InsertLocalWallboxToUpload(WallboxDto);
                await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForOfflineMode(OfflineOperatingMode.Wallbox));
                return;
            }

            await LinkCpoAsync();
            await AssignOtaAsync();

            ProgressText = Localizator.Instance["ConfigurationSaved"];
            await DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["ConfigurationSaved"], Localizator.Instance["Ok"]);
            // Back to the wallbox or network page the change started from; it reloads there.
            await BackToDashboardPage(GetType());
        }
        catch (ConnectivityException)
        {
            ShowError(Localizator.Instance["InternetRequired"]);
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            ShowError(e is TimeoutException ? Localizator.Instance["WallboxNotReachable"] : Localizator.Instance["TryAgainLater"]);
        }
    }

    /// <summary>
    /// The remote command to send, or None for a Bluetooth write. A changed OCPP configuration of
    /// a remotely configured wallbox goes as the OCPP command, which makes the wallbox apply it
    /// (the restart a step may ask for comes with it).
    /// </summary>
    private DeviceCommand GetRpcCommand()
    {
        var command = _successPageDto.CommandToExecute.DeviceCommandToExecute;
        if (!WallboxDto.ManageConfigurationViaRPCOnly())
        {
            return command;
        }

        return _successPageDto.OcppConfigurationDto is { OcppConfigurationChanged: true } ? DeviceCommand.Ocpp : command;
    }

    private async Task<bool> ApplyByRemoteCommandAsync(DeviceCommand command)
    {
        if (IsOffline)
        {
            ShowError(Localizator.Instance["InternetRequired"]);
            return false;
        }

        ProgressText = Localizator.Instance["SavingConfiguration"];
        var result = await ChainOfResponsabilityFactory.GetRpcCommandHandler(_rpcService, command).HandleRequest(WallboxDto);
        if (!IsRemoteCommandAccepted(result))
        {
            _logger.LogError("{@Method} {@Command} {@State}", nameof(ApplyByRemoteCommandAsync), command, result);
            ShowError(Localizator.Instance["TryAgainLater"]);
            return false;
        }

        _isWrittenOnWallbox = true;
        // The backend forwarded the change to the wallbox; the maintenance opened for it ends
        // with the network saved.
        if (_successPageDto.Maintenance)
        {
            await _maintenanceService.FinalizeLocalMaintenanceAsync(NetworkDto, WallboxDto);
            await _networkService.UpdateNetworkAsync(NetworkDto);
            await _maintenanceService.DeleteMaintenanceAsync(NetworkDto.Uid);
        }

        return true;
    }

    private async Task<bool> ApplyOverBluetoothAsync()
    {
        if (!_bleServiceWrapper.IsBluetoothStateOn())
        {
            ShowError(Localizator.Instance["BleMustBeActive"]);
            return false;
        }

        if (!_bleServiceWrapper.IsConnectedTo(WallboxDto.SerialNumber))
        {
            ProgressText = Localizator.Instance["PairingConnectingToWallbox"];
            var connection = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, WallboxDto.SerialNumber));
            if (connection.State != ChargerServiceState.Success)
            {
                _logger.LogError("{@Method} {@State} {@Message}", nameof(ConnectToDevice), connection.State, connection.ErrorMessage);
                ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                return false;
            }
        }

        ProgressText = Localizator.Instance["PairingWritingConfiguration"];
        var chain = ChainOfResponsabilityFactory.GetBleHandler(_evseService, _maintenanceService, _bleServiceWrapper, _wallboxService,
            _networkService,
            _successPageDto.OcppConfigurationDto?.OcppConfigurationChanged ?? false,
            _successPageDto.Maintenance,
            _successPageDto.OffineMode,
            _successPageDto.CommandToExecute.DeviceParameterToWrite);
        ChargerServiceState result;
        try
        {
            result = await chain.HandleRequest(WallboxDto, NetworkDto);
        }
        catch (ConnectivityException)
        {
            // Every handler saves online only after the wallbox took the change.
            _isWrittenOnWallbox = true;
            throw;
        }

        // The handlers report success as CS_SUCCESS or Ok, both Success; a maintenance that could
        // not reach the server is kept finalized on the phone and uploaded later.
        if (result == ChargerServiceState.CS_IS_OFFLINE)
        {
            _isWrittenOnWallbox = true;
            ShowError(Localizator.Instance["InternetRequired"]);
            return false;
        }

        if (result != ChargerServiceState.Success)
        {
            _logger.LogError("{@Method} {@State}", nameof(ApplyOverBluetoothAsync), result);
            ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
            return false;
        }

        _isWrittenOnWallbox = true;
        return true;
    }

    /// <summary>
    /// A wallbox put in OCPP mode belongs from now on to the provider chosen for it, which the
    /// OCPP page shows when opened again.
    /// </summary>
    private async Task LinkCpoAsync()
    {
        if (_successPageDto.OcppConfigurationDto?.CpoDto is { Name.Length: > 0 } cpo && WallboxDto.WallboxAttribute.IsOcppMode)
        {
            await _cpoService.AddEvseToCpo(cpo.Name, WallboxDto.SerialNumber);
        }
    }

    /// <summary>
    /// The firmware the wallbox may be updated to follows its OCPP choice: automatic updates
    /// assign the latest firmware, an OCPP provider keeps the firmware it runs.
    /// </summary>
    private async Task AssignOtaAsync()
    {
        var otaToAssign = _successPageDto.OcppConfigurationDto?.OtaToAssign ?? OtaToAssign.None;
        var result = otaToAssign switch
        {
            OtaToAssign.LastPrilalin => await _otaService.AutoAssignOtaToWb(WallboxDto.SerialNumber),
            OtaToAssign.Cpo or OtaToAssign.CurrentOfWb => await _otaService.AssignOtaToWbIfAvailable(WallboxDto.SerialNumber,
                WallboxDto.WallboxAttribute.ESP32, WallboxDto.WallboxAttribute.StmVersion),
            _ => ResultAssignFwResponse.Ok,
        };

        // The configuration is already saved, so a firmware assignment the backend refuses is
        // only logged.
        if (result != ResultAssignFwResponse.Ok)
        {
            _logger.LogError("{@Method} {@OtaToAssign} {@Result}", nameof(AssignOtaAsync), otaToAssign, result);
        }
    }

    /// <summary>
    /// The backend answers an accepted configuration command with SccLimitChanged and an accepted
    /// schedule with SetSchedulingScheduled; Success comes from a link that also saved the network.
    /// </summary>
    public static bool IsRemoteCommandAccepted(ChargerServiceState state) =>
        state is ChargerServiceState.SccLimitChanged or ChargerServiceState.SetSchedulingScheduled or ChargerServiceState.Success;

    private void ShowError(string text)
    {
        ProgressText = text;
        CanRetry = true;
    }
}
