/*
 * Drives a page where the user chooses between the PM02T30 and PM02T100 current-sensor options for
 * a wallbox and watches live grid-current readings. OnNavigatedTo takes the network and wallbox
 * from the navigation data, sets the default choice and connects to the device over BLE. A
 * dispatcher timer polls the readings every five seconds. It reads them from the connected device,
 * or, during network configuration while online, from the values the EVSE service last stored.
 * Saving checks the choice against the network's supply power, writes it onto the wallbox
 * attribute and moves on to a success page or to the next setup page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Messaging;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class NetworkPowerManagementViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxCommandsCompatibilityService _wallboxCommandsCompatibilityService;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IEvseService _evseService;
    /// <summary>
    /// Created on the application dispatcher, so its ticks run on the UI thread. Appearing and
    /// Disappearing attach and detach its tick handler.
    /// </summary>
    private readonly IDispatcherTimer _timer;

    [ObservableProperty]
    private bool _isFromNetworkConfiguration;

    [ObservableProperty]
    private bool _isFromWbAssociation;

    /// <summary>
    /// Ct1 to Ct3 hold the raw readings divided by 1000. They are set to -1 after a failed poll.
    /// Ct2 and Ct3 stay 0 for a wallbox that is not three-phase.
    /// </summary>
    [ObservableProperty] 
    private float _ct1;
    
    [ObservableProperty]
    private float _ct2;
    
    [ObservableProperty]
    private float _ct3;

    [ObservableProperty]
    private bool _isCtBoxPolling;

    /// <summary>
    /// Set from the compatibility service. It decides whether the sensor choice is shown and
    /// whether saving must check and adjust the supply power.
    /// </summary>
    [ObservableProperty]
    private bool _canUpdatePM02T100;
    
    /// <summary>
    /// IsPM02T30 and IsPM02T100 are complements only in network configuration. Otherwise only
    /// IsPM02T30 is set and IsPM02T100 keeps false. Saving writes IsPM02T100.
    /// </summary>
    [ObservableProperty]
    private bool _isPM02T30;
    
    [ObservableProperty]
    private bool _isPM02T100;

    [ObservableProperty]
    private bool _pMChoiceIsVisible;

    [ObservableProperty]
    private NetworkWallboxDto _networkWallbox;

    [ObservableProperty]
    private NetworkDto _network;

    [ObservableProperty]
    private IWallboxDto _wallbox;

    [ObservableProperty]
    private bool _hasErrors;

    public NetworkPowerManagementViewModel(
        ILogger<NetworkPowerManagementViewModel> logger,
        ISendMessages sender,
        IConnectionService connectionService,
        IBleServiceWrapper bleServiceWrapper,
        IWallboxCommandsCompatibilityService wallboxCommandsCompatibilityService,
        IWallboxRepository wallboxRepository,
        IEvseService evseService) : 
        base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxCommandsCompatibilityService = wallboxCommandsCompatibilityService;
        _wallboxRepository = wallboxRepository;
        _timer = Application.Current!.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(5000);
        _timer.Tick += CtBoxInfoPoll;
        // Polling starts as soon as the view model is built, before any navigation data has been
        // received.
        _timer.Start();
        HasErrors = false;
        _evseService = evseService;
    }
        
    public override async Task OnNavigatedTo(object data)
    {
        try
        {
            IsBusy = true;
            // A null or wrongly typed argument throws here, and the catch below handles it.
            var powerManagementDto = (PowerManagementDto)data;
            Network = powerManagementDto.NetworkWallbox.Network;
            Wallbox = powerManagementDto.NetworkWallbox.Wallbox;
            IsFromNetworkConfiguration = powerManagementDto.IsFromNetworkConfiguration;
            IsFromWbAssociation = powerManagementDto.IsFromWbAssociation;
            NetworkWallbox = powerManagementDto.NetworkWallbox;
            // This must run after Wallbox is assigned, because it reads the wallbox's attributes
            // and OTA data.
            await SetInitialValues();
            var result = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, Wallbox.SerialNumber));
            // In the association flow, a failed connection returns here and leaves HasErrors
            // unchanged.
            if (IsFromWbAssociation && result.HasErrors) return;                
            // The error is flagged only when the connection failed and the app is offline. With a
            // failed connection while online, the poll's service fallback reports the errors
            // instead.
            HasErrors = result.HasErrors && IsOffline;
            _timer.Start();
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SetInitialValues()
    {
        // For example, a three-phase wallbox that can manage PM02T100 shows the choice, while a
        // single-phase one hides it.
        CanUpdatePM02T100 = await _wallboxCommandsCompatibilityService.CanWbManageParameter(Wallbox.GetOtaDto(), DeviceParameter.PM02T100);
        PMChoiceIsVisible = Wallbox.WallboxAttribute.EVSEIsThreePhase && CanUpdatePM02T100;
        if (IsFromNetworkConfiguration)
        {
            // The sensor flag being on means PM02T100, so PM02T30 is its negation.
            IsPM02T30 = !Wallbox.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn;
            IsPM02T100 = !IsPM02T30;
        }
        else
        {
            IsPM02T30 = true;
        }
    }

    /// <summary>
    /// Concurrent executions are disabled, so a second tap while saving does nothing.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SaveAsync()
    {
       await InnerSave();
    }

    private async Task InnerSave()
    {
        try
        {
            // Selecting PM02T30 when the network's supply power exceeds TriphaseMaxPowerCT30 only
            // shows a warning, and nothing is changed.
            if (CanUpdatePM02T100 && IsPM02T30 && Network.NetworkAttributeDto.SupplyMaxPower > NetworkConfigurationService.TriphaseMaxPowerCT30)
            {
                await DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["SelectedDeviceNotAllowedWithCurrentNetworkConfiguration"], Localizator.Instance["Ok"]);
                return;
            }
            
            // If the selection in network configuration equals the stored flag, the page pops back
            // without pushing a success page.
            if (IsFromNetworkConfiguration && NetworkWallbox.Wallbox.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn == IsPM02T100)
            {
                await Pop();
                return;
            }
            
            // OnNavigatedTo sets NetworkWallbox.Wallbox to the same object as Wallbox, so the
            // pages pushed below see this change.
            NetworkWallbox.Wallbox.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn = IsPM02T100;
            if (IsFromNetworkConfiguration)
            {
                // When the user switches to PM02T100, a wallbox limit at or below the CT30 ceiling
                // is raised to the network's supply power, but only if that power is above the
                // ceiling.
                if (IsPM02T100 && NetworkWallbox.Wallbox.WallboxAttribute.SupplyGridMaxPower <= NetworkConfigurationService.TriphaseMaxPowerCT30 && NetworkWallbox.Network.NetworkAttributeDto.SupplyMaxPower > NetworkConfigurationService.TriphaseMaxPowerCT30)
                {
                    NetworkWallbox.Wallbox.WallboxAttribute.SupplyGridMaxPower = NetworkWallbox.Network.NetworkAttributeDto.SupplyMaxPower;
                }
                
                // Both success pages carry the PM02T100 command. The offline variant is used when
                // there is no connectivity.
                if (IsOffline)
                {
                    await PushHelper.PushSuccessPage(this,
                        SuccessPageDto.CreateForOfflineMode(Wallbox, Network,
                            SuccessPageCommandToExecute.Create(DeviceParameter.PM02T100)));
                    
                    return;
                }

                await PushHelper.PushSuccessPage(this,
                    SuccessPageDto.Create(Wallbox, Network,
                        SuccessPageCommandToExecute.Create(DeviceParameter.PM02T100)));
                return;
            }

            // A wallbox that cannot manage PM02T100 is capped at the CT30 ceiling when the
            // network's supply power is above it.
            if (!CanUpdatePM02T100 && Network.NetworkAttributeDto.SupplyMaxPower > NetworkConfigurationService.TriphaseMaxPowerCT30)
            {
                NetworkWallbox.Wallbox.WallboxAttribute.SupplyGridMaxPower = NetworkConfigurationService.TriphaseMaxPowerCT30;
            }
            
            await GoToNextPage();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    private async Task GoToNextPage()
    {
        // Urban wallboxes go to the internet-connection choice, and all others go to the Wi-Fi
        // page. Both pages receive copies made by CreateDeepCopy.
        if (NetworkWallbox.Wallbox.IsUrban())
        {
            await PushHelper.PushChooseInternetConnectionPage(this, ChooseInternetConnectionPageDto.Create(new NetworkWallboxDto(Network.CreateDeepCopy(), Wallbox.CreateDeepCopy())));
            return;
        }
        
        await PushHelper.PushWifiPage(this, WifiPageDto.Create(new NetworkWallboxDto(Network.CreateDeepCopy(), Wallbox.CreateDeepCopy())));
    }

    protected override Task Appearing()
    {
        // Coming back from a following page starts again the polling that Disappearing stopped.
        _timer.Tick -= CtBoxInfoPoll;
        // The constructor already attached this handler, so the removal above keeps exactly one
        // subscription instead of two on the first Appearing.
        _timer.Tick += CtBoxInfoPoll;
        _timer.Start();
        return base.Appearing();
    }

    protected override Task Disappearing()
    {
        // The timer stops and the handler is detached, so no ticks run while another page is
        // shown.
        _timer.Stop();
        _timer.Tick -= CtBoxInfoPoll;
        return base.Disappearing();
    }

    /// <summary>
    /// This handler is async void for the timer event. The catch below handles its exceptions so
    /// that none escape to the dispatcher.
    /// </summary>
    private async void CtBoxInfoPoll(object? sender, EventArgs e)
    {
        try
        {
            IsCtBoxPolling = true;
            _logger.LogDebug("Polling CtBoxInfo");
            if (_bleServiceWrapper.IsBluetoothStateOn() && _bleServiceWrapper.IsConnectedTo(Wallbox.SerialNumber))
            {
                // Each read gets a fresh token source that cancels after the default BLE timeout.
                var result = await _bleServiceWrapper.ReadCtBoxInfoAsync(new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout));

                if (result.State == ChargerServiceState.Error)
                {
                    _logger.LogDebug("Error on polling CtBoxInfo: {@ErrorMessage}, Device: {@SerialNumber}", result.ErrorMessage, Wallbox.SerialNumber);
                    // Throwing sends the failure to the catch, which marks the readings as -1.
                    throw new Exception(result.ErrorMessage);
                }
                
                Ct1 = result.Result.SupplyGridInstantCurrentL1 / 1000f;
                Ct2 = Wallbox.WallboxAttribute.EVSEIsThreePhase ? result.Result.SupplyGridInstantCurrentL2 / 1000f : 0;
                Ct3 = Wallbox.WallboxAttribute.EVSEIsThreePhase ? result.Result.SupplyGridInstantCurrentL3 / 1000f : 0;
                HasErrors = false;
                return;
            }

            // Without a BLE connection, readings come from the EVSE service only during network
            // configuration while online.
            if (IsFromNetworkConfiguration && !IsOffline)
            {
                var evse = await _evseService.GetEvseBySerialNumberAsync(Wallbox.SerialNumber);
                // A missing EVSE, or one without an active wallbox attribute, falls through to
                // flag an error.
                if (evse != null && evse.WallboxAttribute is { Active: true })
                {
                    Ct1 = evse.WallboxAttribute.LastSupplyGridInstantCurrentL1 / 1000f;
                    Ct2 = evse.WallboxAttribute.EVSEIsThreePhase ? evse.WallboxAttribute.LastSupplyGridInstantCurrentL2 / 1000f : 0;
                    Ct3 = evse.WallboxAttribute.EVSEIsThreePhase ? evse.WallboxAttribute.LastSupplyGridInstantCurrentL3 / 1000f : 0;
                    HasErrors = false;
                    return;
                }

                HasErrors = true;
                return;
            }

            // Any other case without a BLE connection, such as the association flow or offline
            // mode, is flagged as an error.
            HasErrors = true;
        }
        catch (Exception exception)
        {
            // The value -1 marks the readings as failed, as distinct from the 0 used for phases
            // that are absent.
            Ct1 = -1;
            Ct2 = -1;
            Ct3 = -1;
            HasErrors = true;
            await ManageExceptionAsync(exception);
        }
        finally
        {
            IsCtBoxPolling = false;
        }
    }
}
