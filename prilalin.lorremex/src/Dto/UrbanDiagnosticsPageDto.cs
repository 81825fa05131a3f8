using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the diagnostics page: the wallbox and the connection scenario to check. The page
/// refuses an Unknown scenario.
/// </summary>
public class UrbanDiagnosticsPageDto
{
    public IWallboxDto WallboxDto { get; }
    public ConnectivityTypeForScenario Scenario { get; }

    private UrbanDiagnosticsPageDto(IWallboxDto wallboxDto, ConnectivityTypeForScenario scenario)
    {
        WallboxDto = wallboxDto;
        Scenario = scenario;
    }

    internal static UrbanDiagnosticsPageDto Create(IWallboxDto wallboxDto, ConnectivityTypeForScenario scenario)
    {
        return new UrbanDiagnosticsPageDto(wallboxDto, scenario);
    }
}
