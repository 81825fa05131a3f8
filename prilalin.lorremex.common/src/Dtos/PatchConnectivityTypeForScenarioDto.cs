/*
 * Carries a single connectivity type value for a patch request.
 */
namespace prilalin.lorremex.common.Dtos;

public class PatchConnectivityTypeForScenarioDto
{
    public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
}
