/*
 * Carries a network, its wallboxes and a pending update to the electrical step of network
 * creation. NetworkUpdate and Wallboxes have setters, so that step can change them on the instance
 * it receives; Network stays fixed.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkCreateElectricalDto
{
    public NetworkUpdateDto NetworkUpdate { get; set; }
    public NetworkDto Network { get;}
    public IList<IWallboxDto> Wallboxes { get; set; }

    private NetworkCreateElectricalDto(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdate)
    {
        Network = network;
        Wallboxes = wallboxes;
        NetworkUpdate = networkUpdate;
    }

    internal static NetworkCreateElectricalDto Create(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdate)
    {
        return new NetworkCreateElectricalDto(network, wallboxes, networkUpdate);
    }
}
