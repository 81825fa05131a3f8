using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the pairing connection page: the wallbox being paired, its device profile and the
/// firmware versions it must end up with.
/// </summary>
public class ConnectionPageDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public DeviceProfileDto DeviceProfileDto { get; }
    public string StmVersion { get; }
    public string EspVersion { get; }

    private ConnectionPageDto(NetworkWallboxDto networkWallbox, DeviceProfileDto deviceProfileDto, string stmVersion, string espVersion)
    {
        NetworkWallbox = networkWallbox;
        DeviceProfileDto = deviceProfileDto;
        StmVersion = stmVersion;
        EspVersion = espVersion;
    }

    /// <summary>
    /// The STM version comes before the ESP version here, unlike ConfigurationOcppDto.Create.
    /// </summary>
    internal static ConnectionPageDto Create(NetworkWallboxDto networkWallbox, DeviceProfileDto deviceProfileDto, string stmVersion, string espVersion)
    {
        return new ConnectionPageDto(networkWallbox, deviceProfileDto, stmVersion, espVersion);
    }
}
