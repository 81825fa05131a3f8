using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

/// <summary>
/// Last pairing step: links the wallbox to the user (which returns its tokens), writes the
/// configuration and tokens to the wallbox over Bluetooth, pairs it with the network on the
/// backend, releases the maintenance lock and marks the wallbox as a favourite. A failed step shows
/// its text with Retry and Cancel; Retry goes on from the step that failed.
/// </summary>
public partial class PairSuccessViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IWallboxService _wallboxService;
    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    [ObservableProperty] private NetworkWallboxDto _networkWallbox;
    [ObservableProperty] private string _progressText;
    [ObservableProperty] private bool _canRetry;

    private bool _isLinkedToUser;
    private bool _isWrittenOnWallbox;
    private bool _isPairedOnBackend;

    public PairSuccessViewModel(ILogger<PairSuccessViewModel> logger, ISendMessages sender, IConnectionService connectionService,
        IBleServiceWrapper bleServiceWrapper, IWallboxRepository wallboxRepository, IWallboxService wallboxService,
        INetworkService networkService, IMaintenanceService maintenanceService, ISecureStorageHelper secureStorageHelper)
        : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
        _wallboxService = wallboxService;
        _networkService = networkService;
        _maintenanceService = maintenanceService;
        _secureStorageHelper = secureStorageHelper;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        var dto = (PairSuccessDto)parameters;
        NetworkWallbox = dto.NetworkWallbox;
        HasBackButton = false;

        await PairAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RetryBleOperation()
    {
        await PairAsync();
    }

    /// <summary>
    /// Leaves the wizard. Before the wallbox was written the maintenance lock is simply removed;
    /// after that the local record stays finalized, so the app uploads it later.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel()
    {
        try
        {
            if (!_isWrittenOnWallbox)
            {
                await _maintenanceService.JunkLocalMaintenanceAsync(NetworkWallbox.Network);
                if (!IsOffline)
                {
                    await _maintenanceService.DeleteMaintenanceAsync(NetworkWallbox.Network.Uid);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
        }

        await PopToRoot();
    }

    private async Task PairAsync()
    {
        CanRetry = false;
        var wallbox = NetworkWallbox.Wallbox;
        var network = NetworkWallbox.Network;
        try
        {
            if (IsOffline)
            {
                ShowError(Localizator.Instance["InternetRequired"]);
                return;
            }

            if (!_isLinkedToUser)
            {
                ProgressText = Localizator.Instance["PairingSavingOnServer"];
                var email = await _secureStorageHelper.GetCurrentUserEmailAsync();
                await _wallboxService.CheckIfExistsAndInsertRelationOnTbAsync(wallbox, email);
                _isLinkedToUser = true;
            }

            if (!_isWrittenOnWallbox)
            {
                if (!await WriteOnWallboxAsync())
                {
                    return;
                }

                _isWrittenOnWallbox = true;
                // From here the change lives on the wallbox: the local record is finalized so that
                // an interrupted pairing is uploaded later instead of lost.
                await _maintenanceService.FinalizeLocalMaintenanceAsync(network, wallbox);
            }

            ProgressText = Localizator.Instance["PairingSavingOnServer"];
            if (!_isPairedOnBackend)
            {
                await _networkService.PairEvse(wallbox, network, true);
                _isPairedOnBackend = true;
            }

            await _maintenanceService.DeleteMaintenanceAsync(network.Uid);
            await _wallboxService.SetLocalWallboxAsFavoriteAsync(wallbox.SerialNumber, true);

            ProgressText = Localizator.Instance["PairingCompleted"];
            await DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["PairingCompleted"], Localizator.Instance["Ok"]);
            // Back to the network the wallbox was added from; its page reloads on the network
            // update that PairEvse raised.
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
    /// Connects when needed and writes the operating mode configuration, followed by the
    /// parameters (access mode, auto update, Wi-Fi, the first token). Multi-socket wallboxes got
    /// both tokens on the internet connection page; the others get the primary token written again
    /// on its own, so a wallbox whose parameter set leaves it out still has it.
    /// </summary>
    private async Task<bool> WriteOnWallboxAsync()
    {
        var wallbox = NetworkWallbox.Wallbox;
        if (!_bleServiceWrapper.IsBluetoothStateOn())
        {
            ShowError(Localizator.Instance["BleMustBeActive"]);
            return false;
        }

        ProgressText = Localizator.Instance["PairingConnectingToWallbox"];
        if (!_bleServiceWrapper.IsConnectedTo(wallbox.SerialNumber))
        {
            var connection = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, wallbox.SerialNumber));
            if (connection.State != ChargerServiceState.Success)
            {
                _logger.LogError("{@Method} {@State} {@Message}", nameof(ConnectToDevice), connection.State, connection.ErrorMessage);
                ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                return false;
            }
        }

        ProgressText = Localizator.Instance["PairingWritingConfiguration"];
        using var cts = BleServiceWrapper.GetCancellationTokenSource(NetworkWallbox.Network.NetworkAttributeDto.NetworkType);
        var writeResult = await _bleServiceWrapper.WriteConfigurationAsync(NetworkWallbox, cts);
        if (writeResult.State != ChargerServiceState.WriteConfigurationDone)
        {
            _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.WriteConfigurationAsync), writeResult.State, writeResult.ErrorMessage);
            ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
            return false;
        }

        if (!wallbox.IsUrban() && wallbox.ThingsBoardTokens != null && wallbox.ThingsBoardTokens.Any())
        {
            var tokenResult = await _bleServiceWrapper.WriteTbToken(wallbox.GetPrimaryThingsBoardToken(),
                new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout));
            if (tokenResult.State != ChargerServiceState.ThingsboardTokenWritten)
            {
                _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.WriteTbToken), tokenResult.State, tokenResult.ErrorMessage);
                ShowError(Localizator.Instance["ErrorCommunicationBluetooth"]);
                return false;
            }
        }

        return true;
    }

    private void ShowError(string text)
    {
        ProgressText = text;
        CanRetry = true;
    }
}
