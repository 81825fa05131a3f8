/*
 * Carries a network, its wallboxes, and optionally a pending network update and a wallbox being
 * paired, to the master-slave power configuration step.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class MasterSlaveConfigPowerDto
{
    public NetworkDto Network { get;}
    /// <summary>
    /// Settable, unlike Network and Wallboxes, so a later step can replace the update or the
    /// pairing wallbox on the same instance.
    /// </summary>
    public NetworkUpdateDto NetworkUpdateDto { get; set; }
    public IList<IWallboxDto> Wallboxes { get;}
    public NetworkWallboxDto PairingWallbox { get; set; }
    
    private MasterSlaveConfigPowerDto(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto, NetworkWallboxDto pairingWallbox)
    {
        Network = network;
        Wallboxes = wallboxes;
        NetworkUpdateDto = networkUpdateDto;
        PairingWallbox = pairingWallbox;
    }

    /// <summary>
    /// Both optional arguments default to null, so callers outside pairing pass only the network
    /// and wallboxes.
    /// </summary>
    internal static MasterSlaveConfigPowerDto Create(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto = null, NetworkWallboxDto pairingWallbox = null)
    {
        return new MasterSlaveConfigPowerDto(network,wallboxes, networkUpdateDto, pairingWallbox);
    }
}
