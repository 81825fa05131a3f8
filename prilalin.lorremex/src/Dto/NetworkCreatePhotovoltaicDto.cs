/*
 * Carries a network, its wallboxes and a pending update to the photovoltaic step of network
 * creation. Unlike the electrical step's DTO, all three properties are get-only, so they stay as
 * passed to Create.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkCreatePhotovoltaicDto
{
    public NetworkDto Network { get;}
    public NetworkUpdateDto NetworkUpdate { get; }
    public IList<IWallboxDto> Wallboxes { get;}

    private NetworkCreatePhotovoltaicDto(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdate)
    {
        Network = network;
        Wallboxes = wallboxes;
        NetworkUpdate = networkUpdate;
    }

    internal static NetworkCreatePhotovoltaicDto Create(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdate)
    {
        return new NetworkCreatePhotovoltaicDto(network, wallboxes, networkUpdate);
    }
}
