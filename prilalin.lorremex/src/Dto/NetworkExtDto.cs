/*
 * Bundles a network with its members and RFID entries; only Rfids can be replaced after
 * construction.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

class NetworkExtDto
{
    public NetworkExtDto(NetworkDto network, List<MemberDto> members, List<RfidDto> rfids)
    {
        Network = network;
        Members = members;
        Rfids = rfids;
    }

    public List<RfidDto> Rfids { get; set; }
    public NetworkDto Network { get;}
    public List<MemberDto> Members { get;}
}
