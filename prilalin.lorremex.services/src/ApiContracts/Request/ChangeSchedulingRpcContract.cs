/*
 * Pairs an Active flag with the schedule entries to send in an RPC.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class ChangeSchedulingRpcContract
{
	public bool Active { get; set; }
	public IEnumerable<ScheduleContract> Schedules { get; set; }
}
