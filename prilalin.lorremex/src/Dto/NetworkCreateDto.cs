/*
 * Opens network creation either blank or for editing. IsEdit is derived from Network on each read:
 * CreateForInsert leaves Network null, giving false, while CreateForEdit with a null network would
 * also report false.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkCreateDto
{
    public NetworkDto Network { get;}
    public IList<IWallboxDto> Wallboxes { get;}
    public bool IsEdit => Network != null;

    private NetworkCreateDto(NetworkDto network, IList<IWallboxDto> wallboxes)
    {
        Network = network;
        Wallboxes = wallboxes;
    }
    
    internal static NetworkCreateDto CreateForInsert()
    {
        return new NetworkCreateDto(null, null);
    }
    
    internal static NetworkCreateDto CreateForEdit(NetworkDto network, IList<IWallboxDto> wallboxes)
    {
        return new NetworkCreateDto(network, wallboxes);
    }
}
