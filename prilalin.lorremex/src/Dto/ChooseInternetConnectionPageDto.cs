using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the internet connection choice page.
/// Create is the pairing flow (IsPairing true), Edit changes an installed wallbox.
/// </summary>
public class ChooseInternetConnectionPageDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public bool IsPairing { get; }

    private ChooseInternetConnectionPageDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static ChooseInternetConnectionPageDto Create(NetworkWallboxDto networkWallbox)
    {
        return new ChooseInternetConnectionPageDto(networkWallbox, true);
    }

    internal static ChooseInternetConnectionPageDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new ChooseInternetConnectionPageDto(networkWallbox, false);
    }
}
