/*
 * Adds a ConnectivityTypeForScenario value to the empty EVSE patch base type.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchConnectivityTypeForScenarioRequestContract : PatchEvseRequestContract
{
	public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
}
