/*
 * Holds one day, a time of day and a percentage stored as a long.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class VehicleChargeSettingContract
{
	public DayOfWeek Day { get; set; }
	public TimeSpan Time { get; set; }
	public long Percentage { get; set; }
}
