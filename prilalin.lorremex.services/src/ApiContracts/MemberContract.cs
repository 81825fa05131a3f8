/*
 * User contract plus the member's role, carried as a raw byte.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class MemberContract : UserContract
{
    #region Properties

    public byte Role { get; set; }

    #endregion
}
