/*
 * Pairs a network member with a flag telling whether that member is the current user.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class MemberNetworkDto
{
    public MemberDto MemberDto { get; }
    public bool IsMe { get; }

    public MemberNetworkDto(MemberDto memberDto, bool isMe)
    {
        MemberDto = memberDto;
        IsMe = isMe;
    }
    
}
