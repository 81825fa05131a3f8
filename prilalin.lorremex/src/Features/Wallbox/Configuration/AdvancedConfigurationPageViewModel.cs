/*
 * Backs an advanced wallbox configuration screen. On navigation it takes the wallbox and network
 * data from a ConfigurationPageDto, connects to the charger over Bluetooth LE and decides whether
 * the dry-contact setting can be edited. Editing needs a live BLE connection, a Swiss network
 * country and device support for the sleep-mode parameter. Before opening the dry-contact page it
 * reads the charger's EVSE state over BLE and goes ahead only when that read reports WAIT or
 * CONNECTED_TO_BOX. BLE connection-lost and Bluetooth-state events update the connection flag and
 * recompute edit permission; these subscriptions are renewed on appearing and removed on
 * disappearing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class AdvancedConfigurationPageViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IBleService _bleService;
    private readonly IWallboxCommandsCompatibilityService _deviceCommandsCompatibilityService;
    
    [ObservableProperty]
    private IWallboxDto _wallboxDto;
    
    [ObservableProperty]
    private NetworkDto _networkDto;
    
    [ObservableProperty]
    private bool _dryContactIsEditable;
    
    [ObservableProperty]
    private bool _bleConnectionEnabled;

    /// <summary>
    /// Last EVSE state read: result is true only for WAIT or CONNECTED_TO_BOX, and a failed read
    /// stores (false, ERROR).
    /// </summary>
    [ObservableProperty] 
    private (bool result, EvseStateDto state) _evseState;
    
    /// <summary>
    /// True while the dry-contact page is being opened; BlockOpenPage returns its negation as the
    /// command's CanExecute.
    /// </summary>
    private bool _blockOpenPage;
    

    public AdvancedConfigurationPageViewModel(ISendMessages sender,
        IConnectionService connectionService, 
        IBleServiceWrapper bleServiceWrapper,
        IWallboxCommandsCompatibilityService deviceCommandsCompatibilityService,
        IWallboxRepository wallboxRepository,
        IBleService bleService) : base(sender, connectionService)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _deviceCommandsCompatibilityService = deviceCommandsCompatibilityService;
        _wallboxRepository = wallboxRepository;
        _bleService = bleService;
        // Also subscribed in Appearing, which removes each handler before adding it so it is not
        // attached twice.
        _bleService.DeviceConnectionLost += BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged += BleService_BluetoothStateChanged;

    }
    
    public override async Task OnNavigatedTo(object data)
    {
        // A direct cast outside the try block, so data of another type throws InvalidCastException
        // and is not passed to ManageExceptionAsync.
        var dto = (ConfigurationPageDto)data;
        try
        {
            SetBusy();
            WallboxDto = dto.WallboxDto;
            NetworkDto = dto.NetworkDto;
            // Edit permission reads BleConnectionEnabled, so it has to be computed after the
            // connection attempt.
            await ConnectToEvse(WallboxDto.SerialNumber);
            await SetEditPermission();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
            return;
        }
        finally
        {
            SetNotBusy();
        }
    }
    
    protected override Task Appearing()
    {
        // Removing before adding leaves exactly one subscription even though the constructor
        // already subscribed.
        _bleService.DeviceConnectionLost -= BleService_DeviceConnectionLost;
        _bleService.DeviceConnectionLost += BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged -= BleService_BluetoothStateChanged;
        _bleService.BluetoothStateChanged += BleService_BluetoothStateChanged;
        return base.Appearing();
    }

    protected override Task Disappearing()
    {
        // While the page is hidden, Bluetooth events no longer reconnect or change this view
        // model.
        _bleService.DeviceConnectionLost -= BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged -= BleService_BluetoothStateChanged;
        return base.Disappearing();
    }
   
    private async Task ConnectToEvse(string serialNumber)
    {
        var isWallboxConnected = false;
        var taskResult = await ConnectToDevice(_bleServiceWrapper,
            await CreateConnectionRequest(_wallboxRepository, serialNumber));

        // Cancelled, or any state not listed, shows no error but still leads to the alert and back
        // navigation below.
        switch (taskResult.State)
        {
            case ChargerServiceState.Successful:
                isWallboxConnected = true;
                break;
            case ChargerServiceState.Error:
                await ManageExceptionAsync(new Exception(taskResult.ErrorMessage));
                break;
            case ChargerServiceState.Cancelled:
                break;
        }

        if (!isWallboxConnected) // it could be a wallbox online to update, so screen should be closed
        {
            await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],
                Localizator.Instance[LocalizationKeys.OnlineToUpdate],
                Localizator.Instance[LocalizationKeys.Ok]);
            await NavigateBack();
            // Busy is cleared here because the page is leaving; on the OnNavigatedTo path the
            // finally block clears it again.
            SetNotBusy();
            return;
        }
        
        // Reached only on Successful; SetEditPermission and CanPushPage both read this flag.
        BleConnectionEnabled = true;
    }

    
    private bool BlockOpenPage() => !_blockOpenPage;

    /// <summary>
    /// AllowConcurrentExecutions = false stops a second tap from starting an overlapping run.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(BlockOpenPage))]
    private async Task OpenDrycontactConfigurationPage()
    {
        await InnerOpenDryContactConfigurationPage();
    }
    
    private async Task InnerOpenDryContactConfigurationPage()
    {
        try
        {
            // Cleared in finally so the page can be opened again even if the state check or the
            // push throws.
            _blockOpenPage = true;
            if (!await CanPushPage())
            {
                return; //exit
            }

            // The new ConfigurationPageDto carries the same wallbox and network data forward.
            await PushHelper.PushDryContactConfigurationPage(this, ConfigurationPageDto.Create(WallboxDto,NetworkDto));
        }
        finally
        {
            _blockOpenPage = false;
        }
    }
    
    private async Task SetEditPermission()
    {
        // Example: BLE connected and a Swiss country ask the compatibility service about
        // SleepMode; with BLE disconnected the result is false and the service is not called.
        var result = BleConnectionEnabled && CountriesService.IsCountrySwitzerland(NetworkDto.NetworkAttributeDto.Country);
        if (result)
        {
            result = await _deviceCommandsCompatibilityService.CanWbManageParameter(WallboxDto.GetOtaDto(),DeviceParameter.SleepMode);
        }

        DryContactIsEditable = result;
    }

    /// <summary>
    /// Called here with no commands. With BLE off the RPC branch is skipped, so the final else
    /// shows TryAgainLater and returns false. With BLE on, a CHARGING state gives the cable alert
    /// and false, and an ERROR state gives TryAgainLater and false.
    /// </summary>
    private async Task<bool> CanPushPage(params DeviceCommand[] commandsForRpc)
    {
        var canPushPage = true;
        if (BleConnectionEnabled)
        {
            // The callback runs after EvseState has been refreshed, so it reads the new value and
            // sets the captured canPushPage.
            await GetEvseStateAndUpdateLocal(async () =>
            {
                var isCharging = IsCharging(EvseState.state);
                if (EvseState.result && !isCharging) //can be edit
                {
                    return;
                }
    
                canPushPage = false;
                if (isCharging)
                {
                    await ShowDisconnectCableAlert();
                }
                else
                {
                    await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],
                        Localizator.Instance[LocalizationKeys.TryAgainLater],
                        Localizator.Instance[LocalizationKeys.Ok]);
                }
    
                return;
            });
        }
        else if (commandsForRpc.SafeAny())
        {
            // check if it can be send with mqtt
            if (!(await _deviceCommandsCompatibilityService.CanExecuteRpcCommands(WallboxDto.SerialNumber, 0, commandsForRpc)).All(x => x))
            {
                // A single false flag among the RPC compatibility results for the requested
                // commands blocks the page.
                canPushPage = false;
                await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],Localizator.Instance[LocalizationKeys.TryAgainLater],Localizator.Instance[LocalizationKeys.Ok]);
            }
        }
        else
        {
            canPushPage = false;
            await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],Localizator.Instance[LocalizationKeys.TryAgainLater],Localizator.Instance[LocalizationKeys.Ok]);
        }
    
        return canPushPage;
    }
    
    private async Task GetEvseStateAndUpdateLocal(Func<Task> readEvseStateDoneAction)
    {
        // Bounds the BLE read with the default timeout; the source is disposed when the method
        // returns.
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        var wallboxResult = await _bleServiceWrapper.GetEvseStateAsync(cts);
        // Only Completed counts as a successful read; any other state stores (false, ERROR) so
        // callers block.
        if (wallboxResult.State == ChargerServiceState.Completed)
        {
            EvseState = CanWallboxBeUpdated(wallboxResult.Result);
        }
        else
        {
            EvseState = (false, new EvseStateDto(EVSEState.ERROR)); // if something goes wrong, block updating
        }
    
        if (readEvseStateDoneAction != null)
        {
            await readEvseStateDoneAction();
        }
    }
    
    private static (bool result, EvseStateDto state) CanWallboxBeUpdated(EvseStateDto evseState)
    {
        var state = evseState.EvseState;
        // Example: WAIT gives (true, dto), CHARGING gives (false, dto), and the original dto is
        // kept in both cases.
        return (state is EVSEState.WAIT or EVSEState.CONNECTED_TO_BOX, evseState);
    }
    
    private async Task ShowDisconnectCableAlert()
    {
        // Master networks get their own disconnect-cable message.
        if (NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.Master)
        {
            await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],Localizator.Instance[LocalizationKeys.DisconnectCableMaster],Localizator.Instance[LocalizationKeys.Ok]);
        }
        else
        {
            await DisplayAlert(Localizator.Instance[LocalizationKeys.Warning],Localizator.Instance[LocalizationKeys.DisconnectCable],Localizator.Instance[LocalizationKeys.Ok]);
        }
    }
    
    private bool IsCharging(EvseStateDto state)
    {
        var evseState = state.EvseState;
        // CanPushPage shows the cable alert for these four states instead of TryAgainLater.
        return evseState is EVSEState.AUTHORIZED_CAR or EVSEState.CHARGING or
            EVSEState.FINISH or EVSEState.UNAUTHORIZED_CAR;
    }
    


    private async void BleService_DeviceConnectionLost(object sender, EventArgs e)
    {
        // Cleared first so SetEditPermission makes the dry contact read-only without querying the
        // device.
        BleConnectionEnabled = false;
        await SetEditPermission();
    }

    private async void BleService_BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
    {
        // Only the switch to On matters; it reconnects, which on failure alerts and navigates
        // back, then recomputes edit permission.
        if (e.NewState != BluetoothState.On)
        {
            return;
        }
        
        await ConnectToEvse(WallboxDto.SerialNumber);
        await SetEditPermission();
        
    }

}
