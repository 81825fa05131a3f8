/*
 * Remote operations on networks, keyed by network uid. They cover listing members and changing
 * their roles, adding, pairing and removing EVSEs, creating, updating and deleting networks, and
 * setting the eco type. Members are addressed by user email and EVSEs by serial number.
 */
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;

namespace prilalin.lorremex.services.Resources;

public interface INetworkApiResource
{
    Task<IEnumerable<MemberContract>> GetAllMembers(string networkUid);
    Task RemoveMember(string networkUid, string userEmail);
    Task RemoveEvseFromNetwork(string networkUid, string serialNumber);
    /// <summary>
    /// includeStats defaults to true, but its nullable type also lets callers pass null explicitly.
    /// </summary>
    Task<IEnumerable<UserNetworkWithStatsContract>> GetNetworkListAsync(string userEmail, bool? includeStats = true);
    Task<bool> DeleteNetwork(string networkUid);
    Task<InsertNetworkResponseContract> InsertNetwork(InsertNetworkRequestContract insertNetworkContract);
    Task<bool> InsertMember(string networkUid, InsertMemberInNetworkRequestContract insertNetworkMemberContract);
    Task<bool> InsertEvse(string networkUid, InsertWallBoxInNetworkRequestContract insertWallBoxInNetworkContract);
    Task<IEnumerable<EvseContract>> GetEvses(string networkUid);
    /// <summary>
    /// Takes a user email beside the network uid, unlike GetEvses, which takes only the uid.
    /// </summary>
    Task<IEnumerable<EvseContract>> GetMemberEvses(string networkUid, string userEmail);
    Task<NetworkContract> GetNetworkByUid(string uid);
    Task<NetworkContract> GetNetworkByEvse(string serialNumber);
    Task ChangeMemberRole(string networkUid, string userEmail, MemberRoleChangeRequestContract memberRoleChangeRequestContract);
    Task UpdateNetwork(UpdateNetworkRequestContract updateNetworkRequestContract);
    Task PairEvse(string networkUid, PairEvseToNetworkRequestContract requestContract);
    /// <summary>
    /// The request contract is optional and defaults to null, so a caller can change the eco type
    /// with just the uid and the type.
    /// </summary>
    Task UpdateEcoType(string networkUid, EcoModeType type, UpdateEcoModeTypeRequestContract updateEcoModeTypeRequestContract = null);
}
