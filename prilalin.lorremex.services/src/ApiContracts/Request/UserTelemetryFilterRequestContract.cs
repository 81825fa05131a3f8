/*
 * Adds a WallBoxes filter to the base telemetry filter. It is null when not set.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class UserTelemetryFilterRequestContract : BaseTelemetryFilterRequestContract
{
    public string[] WallBoxes { get; set; }
}
