/*
 * Lets the user choose how a wallbox is allowed to charge (open with autostart, closed, or on a
 * weekly schedule) and sends that choice to the device. OnNavigatedTo copies the wallbox and
 * network from the navigation parameter, and LoadWallboxAsync derives the three mode flags and the
 * seven per-day schedules from that copy. The select commands and the schedule popup change the
 * copy's Scheduling, Autostart and Schedules attributes. InnerConfirmAsync then writes the copy
 * over Bluetooth when a link can be made, or falls back to RPC commands. After a Bluetooth write,
 * it either updates the remote record or queues the wallbox for offline upload.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using System.Diagnostics.CodeAnalysis;
using prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;

namespace prilalin.lorremex.Features.Wallbox.Block;

public partial class ConfigurationPageViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;

    private readonly IWallboxRepository _wallboxRepository;

    private readonly IWallboxService _wallboxService;

    private readonly IRpcService _rpcService;

    private readonly IWallboxCommandsCompatibilityService _deviceCommandsCompatibilityService;

    /// <summary>
    /// Holds the copy made by CreateDeepCopy in OnNavigatedTo, so every command edits this copy
    /// rather than the DTO passed in by the previous page.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private IWallboxDto _wallboxDto;

    /// <summary>
    /// One entry per day from Monday to Sunday. It is rebuilt on every LoadWallboxAsync and handed
    /// to the schedule popup.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private ObservableCollection<ScheduleDto> _schedules;

    /// <summary>
    /// Locked, Unlocked and Scheduling are derived in LoadWallboxAsync, and at most one of them is
    /// true. They also serve as the CanExecute conditions of SelectClose, SelectOpen and
    /// SelectSchedule.
    /// </summary>
    [ObservableProperty]
    private bool _locked;

    [ObservableProperty]
    private bool _unlocked;

    [ObservableProperty]
    private bool _scheduling;

    /// <summary>
    /// Copy of the network from the navigation parameter. Its NetworkType picks the Bluetooth write
    /// timeout and the Master variants of the alert keys, and the network is part of the written
    /// configuration.
    /// </summary>
    private NetworkDto Network { get; set; }

    public ConfigurationPageViewModel(IBleServiceWrapper bleServiceWrapper, ISendMessages sender, IConnectionService connectionService, IWallboxRepository wallboxRepository, IWallboxService wallboxService, IRpcService rpcService, IWallboxCommandsCompatibilityService deviceCommandsCompatibilityService) : base(sender, connectionService)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
        _wallboxService = wallboxService;
        _rpcService = rpcService;
        _deviceCommandsCompatibilityService = deviceCommandsCompatibilityService;
    }

    /// <summary>
    /// With AllowConcurrentExecutions false, the generated command cannot execute while a previous
    /// run is still awaiting, so a double tap does not open two popups.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenScheduleConfig()
    {
        await InnerOpenScheduleConfig();
    }

    /// <summary>
    /// Also non-concurrent, so a second tap cannot start a second device write while one is in
    /// progress.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        await InnerConfirmAsync();
    }

    /// <summary>
    /// Enabled only while Unlocked is true, in the same way that SelectClose depends on Locked and
    /// SelectSchedule on Scheduling.
    /// </summary>
    [RelayCommand(CanExecute = nameof(Unlocked))]
    private void SelectOpen()
    {
        InnerSelectOpen();
    }

    [RelayCommand(CanExecute = nameof(Locked))]
    private void SelectClose()
    {
        InnerSelectClose();
    }

    [RelayCommand(CanExecute = nameof(Scheduling))]
    private void SelectSchedule()
    {
        InnerSelectSchedule();
    }

    public override async Task NavigateBack()
    {
        await Pop(typeof(ConfigurationPageViewModel));
    }

    public override async Task OnNavigatedTo(object parameters)
    {

        try
        {
            IsBusy = true;
            // The parameter must be a ConfigurationPageDto. Any other type makes the cast throw,
            // and the exception is passed to ManageExceptionAsync.
            var configurationPageDto = (ConfigurationPageDto)parameters;
            WallboxDto = configurationPageDto.WallboxDto.CreateDeepCopy();
            Network = configurationPageDto.NetworkDto.CreateDeepCopy();
            // LoadWallboxAsync clears IsBusy in its own finally, so the busy state ends there,
            // before this method's finally runs.
            await LoadWallboxAsync();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadWallboxAsync()
    {
        try
        {
            IsBusy = true;
            // Scheduling wins over Autostart. For example, Scheduling=true with Autostart=true
            // gives Locked=false, Unlocked=false and Scheduling=true, while Scheduling=false with
            // Autostart=true gives only Unlocked=true.
            Locked = !WallboxDto.WallboxAttribute.Scheduling && !WallboxDto.WallboxAttribute.Autostart;
            Unlocked = !WallboxDto.WallboxAttribute.Scheduling && WallboxDto.WallboxAttribute.Autostart;
            Scheduling = WallboxDto.WallboxAttribute.Scheduling;
            Schedules = GenerateScheduleFromDays(GetDefaultOrderedDays(), WallboxDto);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task InnerConfirmAsync()
    {
        // Confirmation stops here when SchedulesFullyConfigured returns false. Nothing is written,
        // and the busy state was never set.
        if (!WallboxDto.SchedulesFullyConfigured())
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["SchedulingWithoutTimeSlots"], Localizator.Instance["Ok"]);
            return;
        }
        
        
        try
        {
            SetBusy();
            
            // Starts as a non-success state, so if no Bluetooth attempt is made (RPC-only device
            // or Bluetooth off) or the connect call throws into the empty catch, the code below
            // takes the non-Bluetooth path.
            var connectionResult = new BleServiceResult<string>
            {
                State = ChargerServiceState.BleDeviceNotNullable
            };
            
            if (!WallboxDto.ManageConfigurationViaRPCOnly())
            {
                // A link already open to this serial number is reused without reconnecting.
                if (_bleServiceWrapper.IsConnectedTo(WallboxDto.SerialNumber))
                {
                    connectionResult.State = ChargerServiceState.Success;
                }
                else if (_bleServiceWrapper.IsBluetoothStateOn())
                {
                    try
                    {   //Trying to connect with a timeout.
                        connectionResult = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, WallboxDto.SerialNumber));
                    }
                    catch{}
                }
            }

            // RPC is used only when every flag returned for PostWifiConfiguration and
            // PostChargingAccessTimeSlots is true. Note that All also returns true for an empty
            // result.
            if (connectionResult.State != ChargerServiceState.Success)
            {
                //trying to send wifi configuration via cloud if ble is not available.
                if ((await _deviceCommandsCompatibilityService.CanExecuteRpcCommands(WallboxDto.SerialNumber, 0,
                        DeviceCommand.PostWifiConfiguration, DeviceCommand.PostChargingAccessTimeSlots)).All(x => x))
                {
                    // UpdateEvseWithRpc clears the busy state and navigates back on its own, so
                    // this method returns straight away.
                    await UpdateEvseWithRpc();
                    return;
                }
                
                //Local connection expected error.
                if(connectionResult.State == ChargerServiceState.BleTimeOutException)
                {
                    // A connect timeout is reported through ManageExceptionAsync with the
                    // connection's error message; any other non-success state gets the generic
                    // OnlineToUpdate alert. Either way, the page is then left.
                    await ManageExceptionAsync(new Exception(connectionResult.ErrorMessage), true);
                }
                else
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["OnlineToUpdate"], Localizator.Instance["Ok"]);
                }
                
                await NavigateBack();
                SetNotBusy();
                return;
            }
            
            // The cancellation timeout depends on the network type, and the using disposes the
            // source once the write completes.
            using var cts = BleServiceWrapper.GetCancellationTokenSource(Network.NetworkAttributeDto.NetworkType);
            var result = await _bleServiceWrapper.WriteConfigurationAsync(new NetworkWallboxDto(Network, WallboxDto), cts);
            
            // On a failed configuration write, the error is shown and the user stays on this page,
            // so they can retry.
            if (result.State != ChargerServiceState.WriteConfigurationOk)
            {
                await DisplayError(result.State);
                return;
            }
            
            // Time slots are written in a second step, only in schedule mode. Any result other
            // than WriteProgrammedChargingTime shows an alert and leaves the page without updating
            // the remote record.
            if (WallboxDto.WallboxAttribute.Scheduling)
            {
                //Waiting for device connection...
                await Task.Delay(2000);
                if ((await WriteTimeSlots()).State != ChargerServiceState.WriteProgrammedChargingTime)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["OnlineToUpdate"], Localizator.Instance["Ok"]);
                    await NavigateBack();
                    return;
                }
            }
            
            // This is reached only after a successful device write. When online, the remote record
            // is updated; if that throws, or when offline, the wallbox is queued for upload
            // instead.
            if (!IsOffline)
            {
                try
                {
                    await _wallboxService.UpdateRemoteWallboxAsync(WallboxDto);

                    SetNotBusy();
                    await NavigateBack();
                }
                catch (Exception e)
                {
                    SetNotBusy();
                    await SaveDataToUploadAndPushBlockingPage();
                }
            }
            else
                await SaveDataToUploadAndPushBlockingPage();
        }
        catch (Exception e)
        {
            // Any other exception goes to ManageExceptionAsync, and the finally clears the busy
            // state on every return path above.
            await ManageExceptionAsync(e, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task UpdateEvseWithRpc()
    {
        try
        {
            // The handler chain is chosen by mode: PostChargingAccessTimeSlots when scheduling,
            // otherwise PostWifiConfiguration. HandleRequest returns the resulting
            // ChargerServiceState.
            var serviceState = await ChainOfResponsabilityFactory.GetRpcCommandHandler(_rpcService, WallboxDto.WallboxAttribute.Scheduling ? 
            DeviceCommand.PostChargingAccessTimeSlots : DeviceCommand.PostWifiConfiguration).HandleRequest(WallboxDto);
            
            // Three states are accepted without any message, and every other state is shown
            // through DisplayError.
            switch (serviceState)
                {
                    case ChargerServiceState.WriteConfigurationOk:
                        break;
                    case ChargerServiceState.SchedulesConfigurationAndRequestConfirmed:
                        break;
                    // The backend answers an accepted autostart change with SccLimitChanged, its
                    // result for every configuration command.
                    case ChargerServiceState.SccLimitChanged:
                        break;
                    default: await DisplayError(serviceState);
                        break;
                }
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex, true);
        }
        finally
        {
            // The busy state is cleared and the page popped whether the RPC call succeeded,
            // reported an error or threw.
            SetNotBusy();
            await NavigateBack();
        }
    }

    private async Task SaveDataToUploadAndPushBlockingPage()
    {
        // The wallbox is stored locally before the offline blocking page is pushed.
        await _wallboxService.InsertLocalWallboxToUpload(WallboxDto);
        await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForOfflineMode(OfflineOperatingMode.Wallbox));
    }

    /// <summary>
    /// Maps a failure state to a localized message key. For example, BleScanTimeout on a
    /// LocalMaster network reads the key BleScanTimeoutMaster, and on any other network reads
    /// BleScanTimeout. BleTimeOutException reads its own name, and unlisted states fall back to
    /// OnlineToUpdate.
    /// </summary>
    private async Task DisplayError(ChargerServiceState result)
    {
        //Local connection expected error.
        if (result is ChargerServiceState.BleTimeOutException or ChargerServiceState.BleConnectionUnexpectedError)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[result.ToString()], Localizator.Instance["Ok"]);
        }
        else
        {
            if (result is ChargerServiceState.BleScanTimeout or ChargerServiceState.BleDeviceNotFound or ChargerServiceState.ConnectionRequestTimeout)
            {
                if (Network.NetworkAttributeDto.NetworkType == NetworkType.LocalMaster)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[$"{result}Master"], Localizator.Instance["Ok"]);
                }
                else
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[result.ToString()], Localizator.Instance["Ok"]);
                }
            }
            else await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["OnlineToUpdate"], Localizator.Instance["Ok"]);
        }
    }

    private async Task<BleServiceResult<string>> WriteTimeSlots()
    {
        // The time-slot write uses the fixed VeryLongCancellationTokenTimeout rather than the
        // network-dependent source used for the configuration write.
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.VeryLongCancellationTokenTimeout);
        return await _bleServiceWrapper.WriteDayAccessTimeSlotsAsync(WallboxDto, cts);
    }

    /// <summary>
    /// Each select method sets both attributes as a pair: open means Autostart without scheduling,
    /// close means neither, and schedule means Scheduling without Autostart.
    /// </summary>
    private void InnerSelectOpen()
    {
        WallboxDto.WallboxAttribute.Scheduling = false;
        WallboxDto.WallboxAttribute.Autostart = true;
    }

    private void InnerSelectClose()
    {
        WallboxDto.WallboxAttribute.Scheduling = false;
        WallboxDto.WallboxAttribute.Autostart = false;
    }

    private void InnerSelectSchedule()
    {
        WallboxDto.WallboxAttribute.Scheduling = true;
        WallboxDto.WallboxAttribute.Autostart = false;
    }

    private async Task InnerOpenScheduleConfig()
    {
        // The current Schedules collection is passed to the popup, which returns the edited week,
        // or null.
        var weekSchedule = await PushHelper.ShowSchedulePopup(this, Schedules);
        // Schedule mode is set even when the popup returns null. Only the Schedules list is kept
        // unchanged in that case.
        WallboxDto.WallboxAttribute.Autostart = false;
        WallboxDto.WallboxAttribute.Scheduling = true;
        if (weekSchedule is not null)
        {
            WallboxDto.WallboxAttribute.Schedules = weekSchedule.GetActiveSchedules();
        }
        // Reloading recomputes the mode flags and rebuilds Schedules from the updated attributes.
        await LoadWallboxAsync();
    }

    /// <summary>
    /// Produces one ScheduleDto per entry of orderedDays, in that order, each looked up through
    /// GetLocalSchedule by the entry's day.
    /// </summary>
    private static ObservableCollection<ScheduleDto> GenerateScheduleFromDays(IEnumerable<DayDto> orderedDays, IWallboxDto wallbox)
    {
        var tempCollection = new ObservableCollection<ScheduleDto>(
            orderedDays.Select(x => wallbox.GetLocalSchedule(x.Day))
        );

        return tempCollection;
    }

    /// <summary>
    /// A Monday-first week with all days unselected. GenerateScheduleFromDays reads only the Day of
    /// each entry.
    /// </summary>
    private static IEnumerable<DayDto> GetDefaultOrderedDays()
    {
        return new List<DayDto>
        {
            new() { Day = DayOfWeek.Monday, Selected = false },
            new() { Day = DayOfWeek.Tuesday, Selected = false },
            new() { Day = DayOfWeek.Wednesday, Selected = false },
            new() { Day = DayOfWeek.Thursday, Selected = false },
            new() { Day = DayOfWeek.Friday, Selected = false },
            new() { Day = DayOfWeek.Saturday, Selected = false },
            new() { Day = DayOfWeek.Sunday, Selected = false }
        };
    }
}
