/*
 * Holds the shared telemetry filter: a charge start and end range as long timestamps, a page limit
 * and an RFID list.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class BaseTelemetryFilterRequestContract
{
	public long ChargesStartTs { get; set; }
	public long ChargesEndTs { get; set; }
	/// <summary>
	/// Nullable, so a request can leave the page limit unset instead of sending 0.
	/// </summary>
	public int? LimitPerPage { get; set; }
	public string[] Rfids { get; set; }
}
