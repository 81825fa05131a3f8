/*
 * Holds a week of charging time ranges, up to three slots per day, that the user edits one day at
 * a time. OnNavigatedTo reads the page parameter, decides whether the self-consumption choice is
 * shown and enabled, and builds NewWeekSchedules from the incoming schedules. Every edit command
 * writes into NewWeekSchedules for SelectedDay, and LoadSelectedDayRanges then copies that day's
 * slots into the bindable Start/End and Show properties. Save returns the whole NewWeekSchedules
 * through Pop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using static System.DayOfWeek;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class ChargingProgrammingSchedulesViewModel : BaseViewModel
{
    /// <summary>
    /// The seven day chips, Monday to Sunday; only the chip for SelectedDay has Selected set.
    /// </summary>
    [ObservableProperty] private ObservableCollection<DayDto> _orderedDays;

    /// <summary>
    /// Key into NewWeekSchedules for every edit; it starts on Monday to match the chip that
    /// GetDefaultDaySchedule marks as selected.
    /// </summary>
    [ObservableProperty] private DayOfWeek _selectedDay = DayOfWeek.Monday;

    [ObservableProperty] private WeekSchedulesDto _newWeekSchedules;
    /// <summary>
    /// Each flag is true while the matching slot of the selected day has a start time.
    /// </summary>
    [ObservableProperty] private bool _showRange1;
    [ObservableProperty] private bool _showRange2;
    [ObservableProperty] private bool _showRange3;
    /// <summary>
    /// Display copies of the selected day's slots; the stored values live in NewWeekSchedules, and
    /// LoadSelectedDayRanges overwrites these copies after each change.
    /// </summary>
    [ObservableProperty] private TimeSpan? _start1;
    [ObservableProperty] private TimeSpan? _end1;
    [ObservableProperty] private TimeSpan? _start2;
    [ObservableProperty] private TimeSpan? _end2;
    [ObservableProperty] private TimeSpan? _start3;
    [ObservableProperty] private TimeSpan? _end3;
    /// <summary>
    /// True when any day of the week has an active schedule, not only the selected day.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanSave))]
    private bool _hasRanges;

    [ObservableProperty] private bool _showAddButton = true;

    /// <summary>
    /// True while the form for a new range is open; Save stays unavailable until it is saved or
    /// cancelled.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanSave))]
    private bool _showAddRangeHour;

    /// <summary>
    /// Reset to 00:00 after each save or cancel; an end of 00:00 fails IsRangeValid, so an
    /// untouched form is rejected.
    /// </summary>
    [ObservableProperty] private TimeSpan? _newStart = TimeSpan.Zero;
    [ObservableProperty] private TimeSpan? _newEnd = TimeSpan.Zero;

    [ObservableProperty] private string _serialNumber;
    
    [ObservableProperty] private bool _isChoiceSelfConsumptionVisible;

    /// <summary>
    /// Starts disabled, and OnNavigatedTo decides whether to enable it.
    /// </summary>
    [ObservableProperty] private bool _isChoiceSelfConsumptionDisabled = true;

    /// <summary>
    /// Recomputed whenever HasRanges or ShowAddRangeHour change.
    /// </summary>
    public bool CanSave => HasRanges && !ShowAddRangeHour;

    public ChargingProgrammingSchedulesViewModel(ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService)
    {
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        // This cast runs before the try, so a parameter of another type throws here and does not
        // reach ManageExceptionAsync.
        var inputParameter = (ChargingProgrammingSchedulesPageDto)parameters;
        try
        {
            SetBusy();
            // Shown only for a smart-meter network that is also photovoltaic.
            IsChoiceSelfConsumptionVisible = inputParameter.NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.SmartMeter && inputParameter.NetworkDto.NetworkAttributeDto.IsPhotovoltaic;
            // This reads the visibility set above, so it must come after it. Any wallbox with its
            // eco mode on disables the choice (for one wallbox, the same as reading that one).
            IsChoiceSelfConsumptionDisabled = !IsChoiceSelfConsumptionVisible || inputParameter.Wallboxes.Any(x => x.WallboxAttribute.EcoModeEnabled);
            // Runs last, after the self-consumption flags are set.
            SetInitialValues(inputParameter.Schedules, inputParameter.NetworkDto.NetworkAttributeDto.SelfConsumptionEnabledOutOfTimeSlot);
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            SetNotBusy();
        }
    }

    [RelayCommand]
    private void SelectDay(DayDto dto)
    {
        InnerSelectDay(dto);
    }

    [RelayCommand]
    private void AddNewRangeHour()
    {
        InnerAddNewRangeHour();
    }
    
    [RelayCommand]
    private void ResetRanges()
    {
        InnerResetRanges();
    }

    [RelayCommand]
    private void DeleteTime(string index)
    {
        // The view passes the slot position as text, 0 to 2; non-numeric text throws here, and any
        // other number leaves the slots as they were and only reloads them.
        InnerDeleteTime(int.Parse(index));
    }

    [RelayCommand]
    private void CancelNewRangeHourTime()
    {
        InnerCancelNewRangeHourTime();
    }

    /// <summary>
    /// While a save is running, the command cannot be executed again.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save()
    {
        await Pop(NewWeekSchedules);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SaveNewRangeHour()
    {
        await InnerSaveNewRangeHour();
    }

    private void InnerSelectDay(DayDto day)
    {
        // Reselecting the current day keeps any open new-range form as it is.
        if (day.Day == SelectedDay)
        {
            return;
        }

        // Clears every chip first so that exactly one stays selected.
        foreach (var selectedDay in OrderedDays)
        {
            selectedDay.Selected = false;
        }

        day.Selected = true;

        SelectedDay = day.Day;

        LoadSelectedDayRanges();
    }

    private void SetInitialValues(IEnumerable<ScheduleDto> schedules, bool selfConsumptionEnabledOutOfTimeSlot)
    {
        var weekSchedules = new WeekSchedulesDto { SelfConsumptionEnabledOutOfTimeSlot = selfConsumptionEnabledOutOfTimeSlot };

        // Copies all three slot pairs of each schedule into the entry for its day.
        foreach (var schedule in schedules)
        {
            weekSchedules[schedule.Day].Start1 = schedule.Start1;
            weekSchedules[schedule.Day].End1 = schedule.End1;

            weekSchedules[schedule.Day].Start2 = schedule.Start2;
            weekSchedules[schedule.Day].End2 = schedule.End2;

            weekSchedules[schedule.Day].Start3 = schedule.Start3;
            weekSchedules[schedule.Day].End3 = schedule.End3;
        }

        NewWeekSchedules = weekSchedules;

        // Must come after NewWeekSchedules is assigned, because LoadSelectedDayRanges reads it.
        OrderedDays = GetDefaultDaySchedule();

        LoadSelectedDayRanges();
    }

    private static ObservableCollection<DayDto> GetDefaultDaySchedule()
    {
        return
        [
            new DayDto { Day = Monday, Selected = true },
            new DayDto { Day = Tuesday, Selected = false },
            new DayDto { Day = Wednesday, Selected = false },
            new DayDto { Day = Thursday, Selected = false },
            new DayDto { Day = Friday, Selected = false },
            new DayDto { Day = Saturday, Selected = false },
            new DayDto { Day = Sunday, Selected = false }
        ];
    }

    private void InnerAddNewRangeHour()
    {
        ShowAddRangeHour = true;
        ShowAddButton = false;
    }

    private void InnerResetRanges()
    {
        // Only the selected day is emptied; the other days keep their ranges.
        NewWeekSchedules[SelectedDay] = new ScheduleDto { Day = SelectedDay };
        ShowRange1 = ShowRange2 = ShowRange3 = HasRanges = ShowAddRangeHour = false;
        Start1 = Start2 = Start3 = End1 = End2 = End3 = NewStart = NewEnd = null;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
        ShowAddButton = true;
        // Recomputed over the whole week, so it stays true if another day still has a range.
        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;
    }

    private void InnerDeleteTime(int index)
    {
        // Later slots move up into the deleted one, so the filled slots stay contiguous from slot
        // 1. For example, deleting index 0 from 08–10, 12–14 and 16–18 leaves 12–14 and 16–18 in
        // slots 1 and 2.
        switch (index)
        {
            case 0:
                NewWeekSchedules[SelectedDay].Start1 = NewWeekSchedules[SelectedDay].Start2;
                NewWeekSchedules[SelectedDay].End1 = NewWeekSchedules[SelectedDay].End2;
                NewWeekSchedules[SelectedDay].Start2 = NewWeekSchedules[SelectedDay].Start3;
                NewWeekSchedules[SelectedDay].End2 = NewWeekSchedules[SelectedDay].End3;
                NewWeekSchedules[SelectedDay].Start3 = null;
                NewWeekSchedules[SelectedDay].End3 = null;
                break;
            case 1:
                NewWeekSchedules[SelectedDay].Start2 = NewWeekSchedules[SelectedDay].Start3;
                NewWeekSchedules[SelectedDay].End2 = NewWeekSchedules[SelectedDay].End3;
                NewWeekSchedules[SelectedDay].Start3 = null;
                NewWeekSchedules[SelectedDay].End3 = null;
                break;
            case 2:
                NewWeekSchedules[SelectedDay].Start3 = null;
                NewWeekSchedules[SelectedDay].End3 = null;
                break;
        }

        // Reloading also closes any open new-range form and shows the add button again once slot 3
        // is free.
        LoadSelectedDayRanges();
    }

    private void InnerCancelNewRangeHourTime()
    {
        var start3 = NewWeekSchedules[SelectedDay].Start3;
        // The add button stays hidden only while all three slots are filled.
        ShowAddButton = !start3.HasValue;
        ShowAddRangeHour = false;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
    }

    private async Task InnerSaveNewRangeHour()
    {
        // Checks only the start and end order and the 00:00 end; overlap with existing slots is
        // checked below.
        if (!IsRangeValid(NewStart, NewEnd))
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WallboxScheduleSelectTimeError"], Localizator.Instance["Ok"]);
            return;
        }

        // The new range goes into the first empty slot, which works because deletes keep the slots
        // contiguous. If all three slots are full, nothing is stored, but the state after these
        // branches is still refreshed.
        if (!NewWeekSchedules[SelectedDay].Start1.HasValue)
        {
            NewWeekSchedules[SelectedDay].Start1 = NewStart;
            NewWeekSchedules[SelectedDay].End1 = NewEnd;

            Start1 = NewStart;
            End1 = NewEnd;
            ShowRange1 = true;
        }
        else if (!NewWeekSchedules[SelectedDay].Start2.HasValue)
        {
            // Slot 2 is free here, so only slot 1 needs to be checked against the new range.
            if(!VerifyRangesTimeOverlapping(NewWeekSchedules[SelectedDay].Start1!.Value, NewWeekSchedules[SelectedDay].End1!.Value, NewStart!.Value, NewEnd!.Value))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ScheduleOverlappingRangeHours"], Localizator.Instance["Ok"]);
                return;
            }
            
            NewWeekSchedules[SelectedDay].Start2 = NewStart;
            NewWeekSchedules[SelectedDay].End2 = NewEnd;

            Start2 = NewStart;
            End2 = NewEnd;
            ShowRange2 = true;
        }
        else if (!NewWeekSchedules[SelectedDay].Start3.HasValue)
        {
            // Both filled slots are checked, and the new range must clear each of them.
            if(!VerifyRangesTimeOverlapping(NewWeekSchedules[SelectedDay].Start1!.Value, NewWeekSchedules[SelectedDay].End1!.Value, NewStart!.Value, NewEnd!.Value))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ScheduleOverlappingRangeHours"], Localizator.Instance["Ok"]);
                return;
            }
            
            if(!VerifyRangesTimeOverlapping(NewWeekSchedules[SelectedDay].Start2!.Value, NewWeekSchedules[SelectedDay].End2!.Value, NewStart!.Value, NewEnd!.Value))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ScheduleOverlappingRangeHours"], Localizator.Instance["Ok"]);
                return;
            }
            
            NewWeekSchedules[SelectedDay].Start3 = NewStart;
            NewWeekSchedules[SelectedDay].End3 = NewEnd;

            Start3 = NewStart;
            End3 = NewEnd;
            ShowRange3 = true;
        }

        // The form is closed and reset only after a successful store; the alert paths return with
        // the form still open.
        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;

        var start3 = NewWeekSchedules[SelectedDay].Start3;
        ShowAddButton = !start3.HasValue;

        ShowAddRangeHour = false;

        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;

        // The day's schedule is replaced with its Ordered() result before the display reloads from
        // it, so the shown slots follow that result.
        NewWeekSchedules[SelectedDay] = NewWeekSchedules[SelectedDay].Ordered();
        LoadSelectedDayRanges();
    }

    public static bool VerifyRangesTimeOverlapping(TimeSpan oldStart, TimeSpan oldEnd, TimeSpan newStart,
        TimeSpan newEnd)
    {
        // Returns true when the ranges do not overlap. A new start inside the old range, ends
        // included, is rejected: against 08:00–10:00, a new range starting at 10:00 fails.
        if (newStart >= oldStart && newStart <= oldEnd)
        {
            return false;
        }

        // Otherwise the new range is accepted if it starts after the old start or ends before it.
        // Against 08:00–10:00, 11:00–12:00 passes, 06:00–07:00 passes, and 07:00–09:00 fails. A
        // range ending exactly at 08:00, such as 07:00–08:00, also fails.
        return newStart > oldStart || newEnd < oldStart;
    }

    /// <summary>
    /// A new range needs a start before its end, and an end other than 00:00. For example
    /// 08:00–10:00 is valid; 10:00–08:00, 08:00–08:00 and 22:00–00:00 are not.
    /// </summary>
    public static bool IsRangeValid(TimeSpan? start, TimeSpan? end)
    {
        return !(start >= end || end is null || end == TimeSpan.Zero);
    }

    /// <summary>
    /// Shows the ranges of the selected day: each filled slot with its times, the add button
    /// while a slot is free, and whether any day of the week holds a range.
    /// </summary>
    private void LoadSelectedDayRanges()
    {
        // Reads the stored schedule for SelectedDay, which NewWeekSchedules must already hold.
        var day = NewWeekSchedules[SelectedDay];

        Start1 = day.Start1;
        End1 = day.End1;
        ShowRange1 = day.Start1.HasValue;

        Start2 = day.Start2;
        End2 = day.End2;
        ShowRange2 = day.Start2.HasValue;

        Start3 = day.Start3;
        End3 = day.End3;
        ShowRange3 = day.Start3.HasValue;

        ShowAddRangeHour = false;
        ShowAddButton = !day.Start3.HasValue;
        // Computed over every day, so switching days does not change whether Save is allowed.
        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;
    }
}
