/*
 * Carries the networks offered for selection; the list is stored as passed, so the caller and the
 * page share the same List instance.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkSelectionDto
{
    public List<NetworkDto> Networks { get;}
    
    private NetworkSelectionDto(List<NetworkDto> networks)
    {
        Networks = networks;
    }

    internal static NetworkSelectionDto Create(List<NetworkDto> networks)
    {
        return new NetworkSelectionDto(networks);
    }
}
