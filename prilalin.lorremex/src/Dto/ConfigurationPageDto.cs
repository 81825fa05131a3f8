using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Shared by the configuration, superadmin, advanced and dry-contact pages; each page decides
/// whether it copies the DTOs it is given.
/// </summary>
public class ConfigurationPageDto
{
    public IWallboxDto WallboxDto { get; }
    public NetworkDto NetworkDto { get; }

    private ConfigurationPageDto(IWallboxDto wallboxDto, NetworkDto networkDto)
    {
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
    }

    internal static ConfigurationPageDto Create(IWallboxDto wallboxDto, NetworkDto networkDto)
    {
        return new ConfigurationPageDto(wallboxDto, networkDto);
    }
}
