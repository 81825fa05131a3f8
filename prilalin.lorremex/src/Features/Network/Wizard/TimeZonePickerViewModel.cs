/*
 * Drives a time zone picker popup. On navigation it wraps each incoming time zone in a selectable
 * item, marks the one whose id matches the preselected zone, and moves that item to the top.
 * Selecting clears every flag and then marks only the current item. Confirming closes the popup
 * with the chosen time zone, while going back closes it with the zone that was originally passed
 * in.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class TimeZonePickerViewModel : BasePopupViewModel
{
    private TimeZonePickerPopupDto? _inputDto { get; set; }

    private readonly ICountriesService _countriesService;

    [ObservableProperty]
    private ObservableCollection<SelectableTimeZoneDto> _timeZones;

    [ObservableProperty] private SelectableTimeZoneDto? _selectedTimeZone;

    public TimeZonePickerViewModel(ICountriesService countriesService)
        : base(null)
    {
        _countriesService = countriesService;
    }

    public override async Task OnNavigatedTo(object? parameters)
    {
        // The parameter must be a TimeZonePickerPopupDto, or the cast throws.
        _inputDto = (TimeZonePickerPopupDto)parameters!;

        TimeZones = new ObservableCollection<SelectableTimeZoneDto>(_inputDto.TimeZones.Select(x => new SelectableTimeZoneDto
        {
            TimeZoneDto = x,
            IsSelected = _inputDto.SelectedTimeZone?.Id.Equals(x.Id) ?? false
        }));
        SelectedTimeZone = TimeZones.FirstOrDefault(x => x.IsSelected);

        if (SelectedTimeZone != null)
        {
            // For example, a match at index 3 is removed and reinserted at index 0, and items 0–2
            // each shift down one place.
            TimeZones.Remove(SelectedTimeZone);
            TimeZones.Insert(0, SelectedTimeZone);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Confirm()
    {
        await InnerConfirm();
    }

    [RelayCommand]
    private void SelectTimeZone()
    {
        InnerSelect();
    }
    
    private void InnerSelect()
    {
        if (SelectedTimeZone != null
            && TimeZones != null)
        {
            foreach (var timeZone in TimeZones)
            {
                timeZone.IsSelected = false;
            }

            // If the selected item is not in the list, idx is -1 and every item stays unmarked.
            int idx = TimeZones.IndexOf(SelectedTimeZone);
            if (idx >= 0)
                TimeZones[idx].IsSelected = true;
        }
    }

    public override async Task NavigateBack()
    {
        // Any selection made in the popup is discarded.
        await Popup.CloseAsync(_inputDto?.SelectedTimeZone);
    }

    private async Task InnerConfirm()
    {
        // Closes with null when nothing is selected.
        await Popup.CloseAsync(SelectedTimeZone?.TimeZoneDto);
    }
}
