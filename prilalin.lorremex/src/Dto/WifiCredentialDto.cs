using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the Wi-Fi credentials page; the Wi-Fi page passes its own pairing flag on.
/// </summary>
public class WifiCredentialDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public bool IsPairing { get; }

    private WifiCredentialDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static WifiCredentialDto Create(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        return new WifiCredentialDto(networkWallbox, isPairing);
    }
}
