/*
 * Describes one weekday with up to three Start/End time pairs, each nullable so unused pairs can
 * stay null.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class ScheduleContract
{
	public DayOfWeek Day { get; set; }
	public TimeSpan? Start1 { get; set; }
	public TimeSpan? End1 { get; set; }
	public TimeSpan? Start2 { get; set; }
	public TimeSpan? End2 { get; set; }
	public TimeSpan? Start3 { get; set; }
	public TimeSpan? End3 { get; set; }
}
