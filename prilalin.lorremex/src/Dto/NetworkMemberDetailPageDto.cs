/*
 * Carries one member, the wallboxes shown for that member and the network's UId to the member
 * detail page. All three properties are get-only and keep exactly what was passed to Create.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkMemberDetailPageDto
{
    public MemberDto Member { get; }
    public IEnumerable<IWallboxDto> Wallboxes { get; }
    public string NetworkUId { get; }

    private NetworkMemberDetailPageDto(MemberDto member, IEnumerable<IWallboxDto> wallboxes, string networkUId)
    {
        Member = member;
        Wallboxes = wallboxes;
        NetworkUId = networkUId;
    }

    internal static NetworkMemberDetailPageDto Create(MemberDto member, IEnumerable<IWallboxDto> wallboxes,
        string networkUId)
    {
        return new NetworkMemberDetailPageDto(member, wallboxes, networkUId);
    }
}
