/*
 * Wraps a NetworkWithManagementDto for the network page; only Create can build it, since the
 * constructor is private.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class NetworkPageDto
{
    public NetworkWithManagementDto Network { get;}
    
    private NetworkPageDto(NetworkWithManagementDto network)
    {
        Network = network;
    }

    internal static NetworkPageDto Create(NetworkWithManagementDto network)
    {
        return new NetworkPageDto(network);
    }
}
