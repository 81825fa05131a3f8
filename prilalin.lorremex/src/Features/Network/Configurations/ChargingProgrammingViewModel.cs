/*
 * View model for a network's charging programming screen, where the user picks automatic, manual
 * schedule or off. OnNavigatedTo works on a copy of the incoming network, loads its eco schedule
 * into Schedules and checks that every wallbox supports the HelixSwitch parameter. Only when they
 * all do is the mode chosen from the stored eco type. The schedules page is pushed from here, and
 * its result returns through OnNavigatedBack, which replaces Schedules and the out-of-slot flag on
 * the copy. Save sends either the schedule list or a plain eco type to the network service, then
 * navigates back.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class ChargingProgrammingViewModel : BaseViewModel
{
    private readonly IWallboxCommandsCompatibilityService _commandsCompatibilityService;
    private readonly INetworkService _networkService;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowSchedules))]
    private ObservableCollection<ScheduleDto> _schedules;

    [ObservableProperty]
    private bool _isProgrammingAutomatic;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowSchedules))]
    private bool _isProgrammingManual;

    [ObservableProperty]
    private bool _isProgrammingOff;

    [ObservableProperty]
    private NetworkDto _networkDto;

    private EcoModeType _oldEcoModeType { get; set; }

    /// <summary>
    /// Recomputed whenever Schedules or IsProgrammingManual changes, through the
    /// NotifyPropertyChangedFor attributes on those two fields.
    /// </summary>
    public bool CanShowSchedules => Schedules.SafeAny() && IsProgrammingManual;

    [ObservableProperty]
    private bool _canHandleSection = true;

    private OtaConfigurationDto _otaConfigurationDto;

    private IEnumerable<IWallboxDto> _wallboxes;


    public ChargingProgrammingViewModel(ISendMessages sender,
        IConnectionService connectionService,
        IWallboxCommandsCompatibilityService commandsCompatibilityService,
        INetworkService networkService) : base(sender, connectionService, (ILogger)null)
    {
        _commandsCompatibilityService = commandsCompatibilityService;
        _networkService = networkService;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenChargingProgrammingSchedulesPageIfNeeded()
    {
        // The page opens here only when no schedules exist yet; existing schedules are opened
        // through EditChargingProgrammingSchedules instead.
        if (!Schedules.SafeAny())
        {
            await PushHelper.PushChargingProgrammingSchedulesPage(this, ChargingProgrammingSchedulesPageDto.Create(NetworkDto, _wallboxes));
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task EditChargingProgrammingSchedules()
    {
        await PushHelper.PushChargingProgrammingSchedulesPage(this, ChargingProgrammingSchedulesPageDto.Edit(Schedules, NetworkDto, _wallboxes));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save()
    {
        try
        {
            // Throwing sends the offline case to the catch block, so ManageExceptionAsync reports
            // it like any other failure.
            if (IsOffline)
            {
                throw new ConnectivityException();
            }

            SetBusy();
            if (IsProgrammingManual)
            {
                // A manual schedule needs a time zone on the network. Without one, a warning is
                // shown and nothing is sent, and the finally block still clears the busy state.
                if (string.IsNullOrWhiteSpace(NetworkDto.NetworkAttributeDto.TimeZone))
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["MissingTimezone"], Localizator.Instance["Ok"]);
                    return;
                }
                await _networkService.SetEcoTypeSchedule(NetworkDto.Uid, Schedules, NetworkDto.NetworkAttributeDto.SelfConsumptionEnabledOutOfTimeSlot);
                await NavigateBack();
                return;
            }

            // Any mode that is not manual is saved as SelfConsumption when automatic is selected,
            // and as Off otherwise.
            var ecoMode = IsProgrammingAutomatic ? EcoModeType.SelfConsumption : EcoModeType.Off;

            await _networkService.SetEcoType(NetworkDto.Uid, ecoMode);

            await NavigateBack();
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

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            SetBusy();

            var data = (ChargingProgrammingPageDto)parameters;

            // Edits made on this screen, such as the out-of-slot flag set in OnNavigatedBack, stay
            // on this copy rather than on the object passed in.
            NetworkDto = data.NetworkDto.CreateDeepCopy();
            _wallboxes = data.Wallboxes;
            _oldEcoModeType = NetworkDto.NetworkAttributeDto.EcoModeType;
            _otaConfigurationDto = data.OtaConfigurationDto;
            Schedules = new ObservableCollection<ScheduleDto>(ScheduleDto.Create(NetworkDto.NetworkAttributeDto.EcoSchedule));


            // AllAsync is true only if each wallbox passes the check. When it is false,
            // SetChargingProgramming is skipped and none of the mode flags are set.
            CanHandleSection = await _wallboxes.AllAsync(async x => await _commandsCompatibilityService.CanWbManageParameter(x.GetOtaDto(), DeviceParameter.HelixSwitch, _otaConfigurationDto));
            if (CanHandleSection)
            {
                SetChargingProgramming(NetworkDto.NetworkAttributeDto.EcoModeType);
            }
        }
        finally
        {
            SetNotBusy();
        }
    }

    public override Task OnNavigatedBack(object parameters)
    {
        // Coming back with no result while manual is selected and no schedules exist switches the
        // screen to Off.
        if (parameters == null && IsProgrammingManual && !Schedules.SafeAny())
        {
            IsProgrammingOff = true;
            return base.OnNavigatedBack(parameters);
        }

        if (parameters != null)
        {
            // A non-null result must be a WeekSchedulesDto, or the cast throws. Only its active
            // schedules are kept.
            var weekSchedule = (WeekSchedulesDto)parameters;
            Schedules = new ObservableCollection<ScheduleDto>(weekSchedule.GetActiveSchedules());
            NetworkDto.NetworkAttributeDto.SelfConsumptionEnabledOutOfTimeSlot = weekSchedule.SelfConsumptionEnabledOutOfTimeSlot;
        }

        return base.OnNavigatedBack(parameters);
    }


    private void SetChargingProgramming(EcoModeType ecoType)
    {
        switch (ecoType)
        {
            case EcoModeType.Schedule:
                IsProgrammingManual = true;
                break;
            case EcoModeType.SelfConsumption:
                IsProgrammingAutomatic = true;
                break;
            case EcoModeType.Off:
            // Off and any eco type without its own case both select Off.
            default:
                IsProgrammingOff = true;
                break;
        }
    }
}
