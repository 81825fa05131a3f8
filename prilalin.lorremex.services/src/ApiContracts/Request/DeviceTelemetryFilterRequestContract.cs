/*
 * Extends the base telemetry filter with user criteria.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class DeviceTelemetryFilterRequestContract : BaseTelemetryFilterRequestContract
{
	public string[] Users { get; set; }
	public string UserEmail { get; set; }
	/// <summary>
	/// A plain bool here, so an unset value reads as false, unlike the nullable flag in the network
	/// filter.
	/// </summary>
	public bool NotAuthenticatedTransaction { get; set; }
}
