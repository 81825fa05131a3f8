using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the Wi-Fi network list page.
/// Create is the pairing flow (IsPairing true), Edit changes an installed wallbox.
/// </summary>
public class WifiPageDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public bool IsPairing { get; }

    private WifiPageDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static WifiPageDto Create(NetworkWallboxDto networkWallbox)
    {
        return new WifiPageDto(networkWallbox, true);
    }

    internal static WifiPageDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new WifiPageDto(networkWallbox, false);
    }
}
