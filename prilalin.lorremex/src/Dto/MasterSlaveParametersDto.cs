/*
 * Carries the wallbox to the master-slave parameters step. Create takes isFirstInstallation and
 * stores it as IsPairing, so a first installation is treated as pairing.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class MasterSlaveParametersDto
{
    public NetworkWallboxDto NetworkWallbox { get;}
    public bool IsPairing { get;}
    
    private MasterSlaveParametersDto(NetworkWallboxDto networkWallbox, bool isPairing)
    {
        NetworkWallbox = networkWallbox;
        IsPairing = isPairing;
    }

    internal static MasterSlaveParametersDto Create(NetworkWallboxDto networkWallbox, bool isFirstInstallation)
    {
        return new MasterSlaveParametersDto(networkWallbox, isFirstInstallation);
    }
}
