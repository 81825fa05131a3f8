using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the connectivity check page.
/// Create is the pairing flow (IsPairing true), Edit changes an installed wallbox.
/// </summary>
public class CheckConnectivityDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public bool IsPairing { get; }

    private CheckConnectivityDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static CheckConnectivityDto Create(NetworkWallboxDto networkWallbox)
    {
        return new CheckConnectivityDto(networkWallbox, true);
    }

    internal static CheckConnectivityDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new CheckConnectivityDto(networkWallbox, false);
    }
}
