/*
 * Lists the available time zones together with the id of the user's time zone.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class TimeZoneResponseContract
{
	public IEnumerable<TimeZoneContract> TimeZones { get; set; }
	public string UserTimeZoneId { get; set; }
}
