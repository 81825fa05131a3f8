using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the time zone picker: the zones to list and the one currently chosen (may be null).
/// </summary>
public class TimeZonePickerPopupDto
{
    public IEnumerable<TimeZoneDto> TimeZones { get; }
    public TimeZoneDto SelectedTimeZone { get; }

    private TimeZonePickerPopupDto(IEnumerable<TimeZoneDto> timeZones, TimeZoneDto selectedTimeZone)
    {
        TimeZones = timeZones;
        SelectedTimeZone = selectedTimeZone;
    }

    internal static TimeZonePickerPopupDto Create(IEnumerable<TimeZoneDto> timeZones, TimeZoneDto selectedTimeZone)
    {
        return new TimeZonePickerPopupDto(timeZones, selectedTimeZone);
    }
}
