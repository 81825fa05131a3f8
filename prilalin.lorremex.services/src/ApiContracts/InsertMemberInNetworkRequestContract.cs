/*
 * Request to add a member to a network by email, with a role and the list of EVSE identifiers
 * assigned to them.
 */
using prilalin.lorremex.common.Dtos;
using System.Collections.Generic;
using System.Linq;

namespace prilalin.lorremex.services.ApiContracts
{
    public class InsertMemberInNetworkRequestContract
    {
        #region Properties

        public string Email { get; set; }

        public MemberRole MemberRole { get; set; }

        public string[] Evses { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private InsertMemberInNetworkRequestContract(string email, MemberRole memberRole, string[] evses)
        {
            Email = email;
            MemberRole = memberRole;
            Evses = evses;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Materializes evses with ToArray, so later changes to the source sequence do not reach
        /// the request. A null evses makes ToArray throw ArgumentNullException.
        /// </summary>
        public static InsertMemberInNetworkRequestContract Create(string email, MemberRole memberRole, IEnumerable<string> evses)
        {
            return new InsertMemberInNetworkRequestContract(email, memberRole, evses.ToArray());
        }

        #endregion
    }
}
