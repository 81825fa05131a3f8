using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// The page works on a deep copy of NetworkDto; the wallboxes and the OTA configuration are held
/// by reference.
/// </summary>
public class ChargingProgrammingPageDto
{
    public NetworkDto NetworkDto { get; }
    public IEnumerable<IWallboxDto> Wallboxes { get; }
    public OtaConfigurationDto OtaConfigurationDto { get; }

    private ChargingProgrammingPageDto(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes, OtaConfigurationDto otaConfigurationDto)
    {
        NetworkDto = networkDto;
        Wallboxes = wallboxes;
        OtaConfigurationDto = otaConfigurationDto;
    }

    internal static ChargingProgrammingPageDto Create(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes, OtaConfigurationDto otaConfigurationDto)
    {
        return new ChargingProgrammingPageDto(networkDto, wallboxes, otaConfigurationDto);
    }
}
