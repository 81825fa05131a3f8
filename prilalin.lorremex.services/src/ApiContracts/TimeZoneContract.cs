/*
 * Pairs a time zone id with its display name.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class TimeZoneContract
{
	public string Id { get; set; }
	public string DisplayName { get; set; }
}
