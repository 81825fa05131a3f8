/*
 * Carries a wallbox with its network, user, members, OTA configuration and the admin flag to the
 * wallbox details page, through two Create overloads.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class WallboxDetailsDto
{
    public IWallboxDto Wallbox { get; }
    public UserDto UserDto { get; }
    public NetworkDto NetworkDto { get; }
    public OtaConfigurationDto OtaConfiguration { get; set; }
    public IList<MemberDto> Members { get; set; }
    public bool CurrentUserIsAdmin { get; }

    private WallboxDetailsDto(IWallboxDto wallbox, NetworkDto network, UserDto userDto,
        IList<MemberDto> members, OtaConfigurationDto otaConfiguration, bool currentUserIsAdmin)
    {
        // Wallbox keeps the object returned by CreateDeepCopy rather than the caller's instance.
        Wallbox = wallbox.CreateDeepCopy();
        UserDto = userDto;
        NetworkDto = network;
        Members = members;
        OtaConfiguration = otaConfiguration;
        CurrentUserIsAdmin = currentUserIsAdmin;
    }

    /// <summary>
    /// Takes otaConfiguration before userDto, the reverse of the other overload, and leaves Members
    /// null until someone sets it.
    /// </summary>
    internal static WallboxDetailsDto Create(IWallboxDto wallbox, NetworkDto network,
        OtaConfigurationDto otaConfiguration, UserDto userDto, bool currentUserIsAdmin)
    {
        return new WallboxDetailsDto(wallbox, network, userDto, null, otaConfiguration, currentUserIsAdmin);
    }

    internal static WallboxDetailsDto Create(IWallboxDto wallbox, NetworkDto network, UserDto userDto,
        IList<MemberDto> members, OtaConfigurationDto otaConfiguration, bool currentUserIsAdmin)
    {
        return new WallboxDetailsDto(wallbox, network, userDto, members, otaConfiguration, currentUserIsAdmin);
    }
}
