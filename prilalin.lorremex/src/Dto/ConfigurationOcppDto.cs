using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the OCPP configuration page. Create (OCPP not yet active) passes the firmware
/// versions and no current CPO; Edit passes the current CPO and leaves the versions null, so the
/// page reads them over Bluetooth when it needs them.
/// </summary>
public class ConfigurationOcppDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public List<CpoDto> Cpos { get; }
    public CpoDto CurrentCpo { get; }
    public string EspVersion { get; }
    public string StmVersion { get; }

    private ConfigurationOcppDto(NetworkWallboxDto networkWallbox, List<CpoDto> cpos, CpoDto currentCpo, string espVersion, string stmVersion)
    {
        NetworkWallbox = networkWallbox;
        Cpos = cpos;
        CurrentCpo = currentCpo;
        EspVersion = espVersion;
        StmVersion = stmVersion;
    }

    internal static ConfigurationOcppDto Create(NetworkWallboxDto networkWallbox, List<CpoDto> cpos, string espVersion, string stmVersion)
    {
        return new ConfigurationOcppDto(networkWallbox, cpos, null, espVersion, stmVersion);
    }

    internal static ConfigurationOcppDto Edit(NetworkWallboxDto networkWallbox, List<CpoDto> cpos, CpoDto currentCpo)
    {
        return new ConfigurationOcppDto(networkWallbox, cpos, currentCpo, null, null);
    }
}
