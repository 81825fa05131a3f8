/*
 * Links a user to a network with a role and a last-admin flag.
 */
namespace prilalin.lorremex.common.Dtos;

public class MemberDto {
    public MemberRole Role { get; set; }
    public UserDto User { get; set; }
    public NetworkDto Network { get; set; }
    public bool IsLastAdmin { get; set; }
}
