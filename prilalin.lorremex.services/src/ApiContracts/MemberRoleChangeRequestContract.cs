/*
 * Request body carrying the new role for a network member.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts
{
    public class MemberRoleChangeRequestContract
    {
        #region Properties

        public MemberRole MemberRole { get; set; }
    }

    #endregion
}
