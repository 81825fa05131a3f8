/*
 * Carries the wallbox, and optionally a network update, to the installation page, and marks
 * whether the page runs for pairing or for editing.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class InstallationPageDto
{
    public NetworkWallboxDto NetworkWallbox { get;}
    public  NetworkUpdateDto NetworkUpdateDto { get;}
    public bool IsPairing { get;}
    
    private InstallationPageDto(NetworkWallboxDto networkWallbox, NetworkUpdateDto networkUpdateDto, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
        NetworkUpdateDto = networkUpdateDto;
    }

    /// <summary>
    /// Pairing mode: IsPairing is true and no network update is carried.
    /// </summary>
    internal static InstallationPageDto Create(NetworkWallboxDto networkWallbox)
    {
        return new InstallationPageDto(networkWallbox, null, true);
    }

    internal static InstallationPageDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new InstallationPageDto(networkWallbox, null, false);
    }

    /// <summary>
    /// Only this overload supplies a network update; the other Edit leaves it null, so readers of
    /// NetworkUpdateDto must handle both.
    /// </summary>
    internal static InstallationPageDto Edit(NetworkWallboxDto networkWallbox, NetworkUpdateDto networkUpdateDto)
    {
        return new InstallationPageDto(networkWallbox, networkUpdateDto, false);
    }
}
