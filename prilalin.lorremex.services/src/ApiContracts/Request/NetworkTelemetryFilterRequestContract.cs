/*
 * Extends the base telemetry filter with wallbox and user lists and a nullable
 * NotAuthenticatedTransaction flag.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class NetworkTelemetryFilterRequestContract : BaseTelemetryFilterRequestContract
{
	public string[] WallBoxes { get; set; }
	public string[] Users { get; set; }
	public bool? NotAuthenticatedTransaction { get; set; }
}
