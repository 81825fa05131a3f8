/*
 * Edits a weekly schedule of up to three time ranges per day inside a popup and hands the result
 * back when the popup closes. OnNavigatedTo receives a SchedulePopupDto, copies its schedules into
 * NewWeekSchedules and builds OrderedDays from Monday to Sunday with Monday selected.
 * NewWeekSchedules holds the edited data, while the Start, End and Show properties mirror only the
 * selected day; LoadSelectedDayRanges refreshes them after each change. A new range is entered
 * through AddNewRangeHour and then SaveNewRangeHour, which checks it and fills the first free
 * slot, while DeleteTime and ResetRanges edit the selected day. Save closes the popup with
 * NewWeekSchedules and Cancel closes it with null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Block;

public partial class SchedulePopupViewModel : BasePopupViewModel
{
    /// <summary>
    /// Setting this also raises a change for SelectedDay, which is derived from whichever item has
    /// Selected set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedDay))]
    private ObservableCollection<DayDto> _orderedDays;

    /// <summary>
    /// The week being edited, indexed by DayOfWeek; every editing command writes to the selected
    /// day's entry here, and Save returns this object.
    /// </summary>
    [ObservableProperty]
    private WeekSchedulesDto _newWeekSchedules;

    /// <summary>
    /// True when the caller does not allow saving an empty week; CanSave then requires HasRanges.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [ObservableProperty]
    private bool _hasToCheckSave;

    [ObservableProperty]
    private bool _showRange1;

    [ObservableProperty]
    private bool _showRange2;

    [ObservableProperty]
    private bool _showRange3;

    [ObservableProperty]
    private TimeSpan? _start1;

    [ObservableProperty]
    private TimeSpan? _end1;

    [ObservableProperty]
    private TimeSpan? _start2;

    [ObservableProperty]
    private TimeSpan? _end2;

    [ObservableProperty]
    private TimeSpan? _start3;

    [ObservableProperty]
    private TimeSpan? _end3;

    /// <summary>
    /// Counts active schedules across the whole week, as GetActiveSchedules reports them, not only
    /// the selected day's.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private bool _hasRanges;

    /// <summary>
    /// Hidden while the add-range editor is open and whenever the day's third slot is filled.
    /// </summary>
    [ObservableProperty]
    private bool _showAddButton = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private bool _showAddRangeHour;

    /// <summary>
    /// TimeSpan.Zero is the editor's empty state; an end of zero is rejected when the range is
    /// saved.
    /// </summary>
    [ObservableProperty]
    private TimeSpan? _newStart = TimeSpan.Zero;

    [ObservableProperty]
    private TimeSpan? _newEnd = TimeSpan.Zero;

    [ObservableProperty]
    private string _serialNumber;

    [ObservableProperty]
    private bool _hasErrors;

    public SchedulePopupViewModel() : base(null)
    {
    }

    /// <summary>
    /// Example: with CanSaveEmpty false and no ranges anywhere in the week, HasToCheckSave is true
    /// and HasRanges false, so CanSave is false; it is also false while the add-range editor is
    /// open.
    /// </summary>
    public bool CanSave => (!HasToCheckSave || HasRanges) && !ShowAddRangeHour;

    /// <summary>
    /// Single throws if no day or more than one day is selected, so every change to Selected must
    /// leave exactly one day ticked.
    /// </summary>
    public DayOfWeek SelectedDay => OrderedDays.Single(x => x.Selected).Day;

    [RelayCommand]
    private void SelectDay(DayDto dto) => InnerSelectDay(dto);

    [RelayCommand]
    private void AddNewRangeHour() => InnerAddNewRangeHour();

    [RelayCommand]
    private void CancelNewRangeHourTime() => InnerCancelNewRangeHourTime();

    /// <summary>
    /// The rows pass their number, 1 to 3. int.Parse throws if the command parameter is not a
    /// number.
    /// </summary>
    [RelayCommand]
    private void DeleteTime(string index) => InnerDeleteTime(int.Parse(index) - 1);

    [RelayCommand]
    private void ResetRanges() => InnerResetRanges();

    /// <summary>
    /// With concurrent execution off, a second tap cannot start the command while an alert or the
    /// close is still being awaited.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SaveNewRangeHour() => await InnerSaveNewRangeHour();

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save() => await InnerSaveAsync();

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel() => await InnerCancelAsync();

    public override Task OnNavigatedTo(object data = null)
    {
        var dto = (SchedulePopupDto)data;

        // The cast expects a SchedulePopupDto; any other type throws here, and null throws on the
        // property read.
        HasToCheckSave = !dto.CanSaveEmpty;
        HasErrors = dto.HasErrors;
        SetInitialValues(dto.Schedules);

        return base.OnNavigatedTo(data);
    }

    private void InnerResetRanges()
    {
        NewWeekSchedules[SelectedDay] =
            new ScheduleDto
            {
                Day = SelectedDay,
            };

        ShowRange1 = ShowRange2 = ShowRange3 = ShowAddRangeHour = false;
        // Only the selected day is cleared, so HasRanges stays true if other days still have
        // ranges.
        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;
        // NewStart and NewEnd are set to null here and then back to zero, the editor's empty
        // state.
        Start1 = Start2 = Start3 = End1 = End2 = End3 = NewStart = NewEnd = default;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
        ShowAddButton = true;
    }

    private async Task InnerSaveNewRangeHour()
    {
        // Rejects an empty or reversed range: 10:00 to 09:00, 10:00 to 10:00 or any end of 00:00
        // shows the time error and changes nothing.
        if (NewStart >= NewEnd || NewEnd is null || NewEnd == TimeSpan.Zero)
        {
            await DisplayAlert(
                Localizator.Instance["Warning"],
                Localizator.Instance["WallboxScheduleSelectTimeError"],
                Localizator.Instance["Ok"]);

            return;
        }

        var start1 = NewWeekSchedules[SelectedDay].Start1;
        var end1 = NewWeekSchedules[SelectedDay].End1;
        var start2 = NewWeekSchedules[SelectedDay].Start2;
        var end2 = NewWeekSchedules[SelectedDay].End2;
        var start3 = NewWeekSchedules[SelectedDay].Start3;

        // The new range goes into the first slot whose start is null; the first slot needs no
        // overlap check.
        if (start1 is null)
        {
            NewWeekSchedules[SelectedDay].Start1 = NewStart;
            NewWeekSchedules[SelectedDay].End1 = NewEnd;
            Start1 = NewStart;
            End1 = NewEnd;
            ShowRange1 = true;
        }
        else if (start2 is null)
        {
            // The second slot is checked only against the first range.
            var verifyHour = VerifyRangesTimeOverlapping(start1.Value, end1.Value, NewStart.Value, NewEnd.Value);

            if (!verifyHour)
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
        else
        {
            // With all three slots filled nothing is added, but the steps after this block still
            // run and close the editor.
            if (start3 is null)
            {
                var verifyHour = VerifyRangesTimeOverlapping(start1.Value, end1.Value, NewStart.Value, NewEnd.Value);

                if (!verifyHour)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ScheduleOverlappingRangeHours"], Localizator.Instance["Ok"]);

                    return;
                }

                var hour2Verify = VerifyRangesTimeOverlapping(start2.Value, end2.Value, NewStart.Value, NewEnd.Value);

                if (!hour2Verify)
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
        }

        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;
        ShowAddButton = NewWeekSchedules[SelectedDay].Start3 is null;
        ShowAddRangeHour = false;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
        // The day's entry is replaced by the result of Ordered, and the editor is reloaded from
        // it, so the rows show the stored order rather than the slot just written.
        NewWeekSchedules[SelectedDay] = NewWeekSchedules[SelectedDay].Ordered();
        LoadSelectedDayRanges();
    }

    /// <summary>
    /// Returns true when the new range does not overlap the old one and false when it does;
    /// touching endpoints count as overlap.
    /// </summary>
    public static bool VerifyRangesTimeOverlapping(TimeSpan oldStart, TimeSpan oldEnd, TimeSpan newStart, TimeSpan newEnd)
    {
        // A new start inside the old range, ends included, overlaps: with an old range of 08:00 to
        // 10:00, a new start of 10:00 returns false.
        if (newStart >= oldStart && newStart <= oldEnd)
        {
            return false;
        }

        // Past the first check, newStart > oldStart means the new range starts after oldEnd and
        // passes; otherwise it must end strictly before oldStart. With an old range of 08:00 to
        // 10:00, 06:00 to 07:30 passes, while 06:00 to 08:00 and 07:00 to 09:00 fail.
        return newStart <= oldStart && newEnd < oldStart || newStart > oldStart;
    }

    /// <summary>
    /// Closes the editor without storing anything; the add button comes back only if the day still
    /// has a free slot.
    /// </summary>
    private void InnerCancelNewRangeHourTime()
    {
        ShowAddButton = NewWeekSchedules[SelectedDay].Start3 is null;
        ShowAddRangeHour = false;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
    }

    /// <summary>
    /// Opening the editor also makes CanSave false through ShowAddRangeHour until the range is
    /// saved or cancelled.
    /// </summary>
    private void InnerAddNewRangeHour()
    {
        ShowAddRangeHour = true;
        ShowAddButton = false;
    }

    private void InnerSelectDay(DayDto day)
    {
        // The day's box has already set its Selected. A day unticked below, while the ticked one stays
        // selected, selects nothing; the edited day unticked by the user is ticked again, which keeps
        // exactly one day selected. The day must be an item of OrderedDays, or SelectedDay will throw.
        if (day.Selected || !OrderedDays.Any(x => x.Selected))
        {
            foreach (var item in OrderedDays.Where(x => x != day))
            {
                item.Selected = false;
            }

            day.Selected = true;
            LoadSelectedDayRanges();
        }
    }

    /// <summary>
    /// Cancel closes with null instead, so whoever awaits the popup can tell a save from a cancel.
    /// </summary>
    private async Task InnerSaveAsync() => await Popup.CloseAsync(NewWeekSchedules);

    /// <summary>
    /// Deletes a slot by moving the later ranges up so that filled slots stay at the front:
    /// deleting index 0 from A, B, C leaves B, C and an empty third slot. Any other index leaves
    /// the day unchanged but still reloads the editor.
    /// </summary>
    private void InnerDeleteTime(int index)
    {
        switch (index)
        {
            case 0:
                NewWeekSchedules[SelectedDay].Start1 = NewWeekSchedules[SelectedDay].Start2;
                NewWeekSchedules[SelectedDay].End1 = NewWeekSchedules[SelectedDay].End2;
                NewWeekSchedules[SelectedDay].Start2 = NewWeekSchedules[SelectedDay].Start3;
                NewWeekSchedules[SelectedDay].End2 = NewWeekSchedules[SelectedDay].End3;
                // default sets the nullable times to null, which marks the slot as free.
                NewWeekSchedules[SelectedDay].Start3 = default;
                NewWeekSchedules[SelectedDay].End3 = default;
                break;
            case 1:
                NewWeekSchedules[SelectedDay].Start2 = NewWeekSchedules[SelectedDay].Start3;
                NewWeekSchedules[SelectedDay].End2 = NewWeekSchedules[SelectedDay].End3;
                NewWeekSchedules[SelectedDay].Start3 = default;
                NewWeekSchedules[SelectedDay].End3 = default;
                break;
            case 2:
                NewWeekSchedules[SelectedDay].Start3 = default;
                NewWeekSchedules[SelectedDay].End3 = default;
                break;
        }

        LoadSelectedDayRanges();
    }

    /// <summary>
    /// Only the time values are copied into a new week, so edits do not touch the caller's
    /// ScheduleDto objects; if a day appears twice, the later schedule's times win.
    /// </summary>
    private void SetInitialValues(IEnumerable<ScheduleDto> schedules)
    {
        var weekSchedules = new WeekSchedulesDto();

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

        // OrderedDays must be set before LoadSelectedDayRanges, because SelectedDay reads it.
        OrderedDays = GetDefaultDaySchedule();

        // Each day's box sets its Selected; the selection follows it.
        foreach (var day in OrderedDays)
        {
            // The handler ignores which property changed, so any change a DayDto raises, including
            // Selected set inside InnerSelectDay, runs the selection logic for that day.
            day.PropertyChanged += (_, _) => InnerSelectDay(day);
        }

        LoadSelectedDayRanges();
    }

    private static ObservableCollection<DayDto> GetDefaultDaySchedule() =>
        new()
        {
            new DayDto
            {
                // Monday starts selected, which meets the one-selected-day rule that SelectedDay
                // relies on.
                Day = DayOfWeek.Monday,
                Selected = true,
            },
            new DayDto
            {
                Day = DayOfWeek.Tuesday,
                Selected = false,
            },
            new DayDto
            {
                Day = DayOfWeek.Wednesday,
                Selected = false,
            },
            new DayDto
            {
                Day = DayOfWeek.Thursday,
                Selected = false,
            },
            new DayDto
            {
                Day = DayOfWeek.Friday,
                Selected = false,
            },
            new DayDto
            {
                Day = DayOfWeek.Saturday,
                Selected = false,
            },
            new DayDto
            {
                Day = DayOfWeek.Sunday,
                Selected = false,
            },
        };

    private async Task InnerCancelAsync() => await Popup.CloseAsync(null);

    /// <summary>
    /// Loads the selected day's ranges into the editor: the times, which range rows show, and
    /// whether another range can be added. The add-range editor starts closed.
    /// </summary>
    private void LoadSelectedDayRanges()
    {
        var day = NewWeekSchedules[SelectedDay];
        Start1 = day.Start1;
        End1 = day.End1;
        Start2 = day.Start2;
        End2 = day.End2;
        Start3 = day.Start3;
        End3 = day.End3;
        ShowRange1 = day.Start1 is not null;
        ShowRange2 = day.Start2 is not null;
        ShowRange3 = day.Start3 is not null;
        // Recomputing HasRanges for the whole week on every load keeps CanSave current after adds,
        // deletes and day changes.
        HasRanges = NewWeekSchedules.GetActiveSchedules().Count > 0;
        ShowAddRangeHour = false;
        // The add button shows only while the third slot is free.
        ShowAddButton = day.Start3 is null;
        NewStart = TimeSpan.Zero;
        NewEnd = TimeSpan.Zero;
    }
}
