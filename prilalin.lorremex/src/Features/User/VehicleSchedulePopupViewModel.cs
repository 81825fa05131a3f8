using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.User;

/// <summary>
/// The vehicle's charge plan ("smart planning"): for each day of the week the time by which the
/// battery should reach a percentage. Input is the user's VehicleDto; Save stores the plan on the
/// backend and closes with the updated vehicle, Cancel closes with null.
/// </summary>
public partial class VehicleSchedulePopupViewModel : BasePopupViewModel
{
    private readonly IVehicleService _vehicleService;

    // The plan being edited, one entry per day; the caller's vehicle is untouched until saved.
    private readonly Dictionary<DayOfWeek, VehicleChargeSettingDto> _settings = new();
    private VehicleDto _vehicle;
    private bool _isLoadingDay;

    [ObservableProperty]
    private ObservableCollection<DayDto> _orderedDays;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApplyToEveryDayOfTheWeek))]
    private TimeSpan? _time;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApplyToEveryDayOfTheWeek))]
    private long? _percentage;

    /// <summary>
    /// The states of charge that can be asked for: 5 % to 100 % in steps of 5.
    /// </summary>
    public List<long> PercentageValues { get; } = Enumerable.Range(1, 20).Select(x => x * 5L).ToList();

    /// <summary>
    /// Only a complete day (time and percentage) can be copied to the whole week.
    /// </summary>
    public bool CanApplyToEveryDayOfTheWeek => Time.HasValue && Percentage.HasValue;

    /// <summary>
    /// Exactly one day is selected at a time; OnNavigatedTo starts with Monday.
    /// </summary>
    public DayOfWeek SelectedDay => OrderedDays.Single(x => x.Selected).Day;

    public VehicleSchedulePopupViewModel(IVehicleService vehicleService) : base(null)
    {
        _vehicleService = vehicleService;
    }

    public override Task OnNavigatedTo(object parameters)
    {
        _vehicle = ((VehicleDto)parameters).CreateDeepCopy();

        _settings.Clear();
        foreach (var day in Enum.GetValues<DayOfWeek>())
        {
            // A day the plan does not mention starts empty.
            var setting = _vehicle.Attributes.VehicleChargeSettings?.FirstOrDefault(x => x.Day == day);
            _settings[day] = setting?.CreateDeepCopy() ?? new VehicleChargeSettingDto(day, null, null);
        }

        // Monday first, as in the wallbox schedule popup.
        OrderedDays = new ObservableCollection<DayDto>(
            Enumerable.Range(1, 7).Select(i => new DayDto { Day = (DayOfWeek)(i % 7), Selected = i == 1 }));

        LoadSelectedDay();

        return base.OnNavigatedTo(parameters);
    }

    partial void OnTimeChanged(TimeSpan? value)
    {
        if (!_isLoadingDay && OrderedDays != null)
        {
            _settings[SelectedDay].Time = value;
        }
    }

    partial void OnPercentageChanged(long? value)
    {
        if (!_isLoadingDay && OrderedDays != null)
        {
            _settings[SelectedDay].Percentage = value;
        }
    }

    [RelayCommand]
    private void SelectDay(DayDto day)
    {
        if (day == null || day.Day == SelectedDay)
        {
            return;
        }

        foreach (var item in OrderedDays)
        {
            item.Selected = item.Day == day.Day;
        }

        LoadSelectedDay();
    }

    [RelayCommand]
    private void ResetTime() => Time = null;

    [RelayCommand]
    private void ResetPercentage() => Percentage = null;

    [RelayCommand]
    private void ApplyToEveryDayOfTheWeek()
    {
        foreach (var setting in _settings.Values)
        {
            setting.Time = Time;
            setting.Percentage = Percentage;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save()
    {
        await InnerSaveAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel()
    {
        await NavigateBack();
    }

    private async Task InnerSaveAsync()
    {
        // A day with a time but no percentage (or the other way round) is shown to the user, who
        // completes or resets it.
        foreach (var day in OrderedDays)
        {
            var setting = _settings[day.Day];
            var brokenRule = UserRules.ChargeSettingBrokenRule(setting.Time, setting.Percentage);
            if (brokenRule != null)
            {
                SelectDay(day);
                var dayName = PrilalinSettings.CurrentCulture.DateTimeFormat.GetDayName(day.Day);
                await DisplayAlert(Localizator.Instance["Warning"], $"{dayName}: {Localizator.Instance[brokenRule]}", Localizator.Instance["Ok"]);
                return;
            }
        }

        try
        {
            IsBusy = true;

            // Empty days are left out of the plan.
            _vehicle.Attributes.VehicleChargeSettings = OrderedDays
                .Select(x => _settings[x.Day])
                .Where(x => x.Time.HasValue)
                .Select(x => x.CreateDeepCopy())
                .ToList();

            await _vehicleService.UpdateVehicleAsync(_vehicle.Uid, _vehicle.Attributes);
            IsBusy = false;

            await Popup.CloseAsync(_vehicle);
        }
        catch (Exception e)
        {
            IsBusy = false;
            await ManageExceptionAsync(e);
        }
    }

    private void LoadSelectedDay()
    {
        // Showing another day must not write that day's values back as edits.
        _isLoadingDay = true;
        Time = _settings[SelectedDay].Time;
        Percentage = _settings[SelectedDay].Percentage;
        _isLoadingDay = false;
    }
}
