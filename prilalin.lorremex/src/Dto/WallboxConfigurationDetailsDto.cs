/*
 * Pairs a wallbox with the CurrentUserIsAdmin flag. The constructor is private, so Create is the
 * only way to build one, and both get-only properties stay fixed afterwards.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class WallboxConfigurationDetailsDto
{
    public IWallboxDto WallboxDto { get; }
    public bool CurrentUserIsAdmin { get; }

    private WallboxConfigurationDetailsDto(IWallboxDto wallboxDto, bool currentUserIsAdmin)
    {
        WallboxDto = wallboxDto;
        CurrentUserIsAdmin = currentUserIsAdmin;
    }

    internal static WallboxConfigurationDetailsDto Create(IWallboxDto wallboxDto, bool currentUserIsAdmin)
    {
        return new WallboxConfigurationDetailsDto(wallboxDto, currentUserIsAdmin);
    }
}
