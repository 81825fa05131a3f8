/*
 * Lists the available time zones with the user's chosen zone id.
 */
namespace prilalin.lorremex.common.Dtos;

public class TimeZoneResponseDto
{
    public IEnumerable<TimeZoneDto> TimeZones { get; set; }
    public string UserTimeZoneId { get; set; }
}
