/*
 * Carries the wallbox to the master-slave wiring step; Create marks the pairing flow (IsPairing
 * true) and Edit the editing flow (false), which is the only difference between the two factories.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class MasterSlaveWiringDto
{
    public NetworkWallboxDto NetworkWallbox { get;}
    public bool IsPairing { get;}
    
    private MasterSlaveWiringDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static MasterSlaveWiringDto Create(NetworkWallboxDto networkWallbox)
    {
        return new MasterSlaveWiringDto(networkWallbox, true);
    }
    
    internal static MasterSlaveWiringDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new MasterSlaveWiringDto(networkWallbox, false);
    }
}
