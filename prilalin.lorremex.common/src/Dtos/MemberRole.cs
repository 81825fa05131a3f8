/*
 * Member roles: Administrator 0, BaseMember 1; the other names alias these.
 */
namespace prilalin.lorremex.common.Dtos;

public enum MemberRole
{
    Administrator,
    BaseMember,
    Admin = Administrator,
    AdminNetworkMember = Administrator,
    BaseNetworkMember = BaseMember,
}
