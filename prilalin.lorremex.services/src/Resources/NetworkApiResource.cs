/*
 * Wraps the v3 network routes for networks, their members and their EVSEs. Each method builds a
 * relative URL from its arguments and sends it through the GET, POST, PUT, PATCH or DELETE helper
 * inherited from BaseApiResource. The response then either has its body deserialized by
 * ApiUtils.GetResponse or is handed to AssertResponseIsSuccess when the method returns nothing.
 * Request bodies come from ApiUtils.CreateRequest and are held in using declarations, so they are
 * disposed only when the method ends, after the awaited send. The class keeps no fields of its
 * own; all shared state lives in the base class built from the constructor's three dependencies.
 */
using prilalin.lorremex.common.Dtos.Types;
using System.Net.Http.Json;
using System.Threading.Tasks;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using System.Collections.Generic;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.services.Resources
{
    public class NetworkApiResource : BaseApiResource, INetworkApiResource
    {
        public NetworkApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage) { }

        public async Task<IEnumerable<MemberContract>> GetAllMembers(string networkUid)
        {
            // networkUid goes into the path exactly as given, with no URL encoding, so it has to
            // be usable as a path segment as it stands.
            var networkMembersResponse = await GetAsync($"v3/networks/{networkUid}/members");
            return await ApiUtils.GetResponse<IEnumerable<MemberContract>>(networkMembersResponse);
        }

        public async Task RemoveMember(string networkUid, string userEmail)
        {
            // The member is addressed by email directly in the path. The body is not read here;
            // the response only goes to AssertResponseIsSuccess, so the method has no result.
            var deleteMemberInNetworkResponse = await DeleteAsync($"v3/networks/{networkUid}/members/{userEmail}");
            await deleteMemberInNetworkResponse.AssertResponseIsSuccess();
        }

        public async Task RemoveEvseFromNetwork(string networkUid, string serialNumber)
        {
            var removeEvseResponse = await DeleteAsync($"v3/networks/{networkUid}/evses/{serialNumber}");
            await removeEvseResponse.AssertResponseIsSuccess();
        }

        public async Task<bool> DeleteNetwork(string networkUid)
        {
            // Both query flags are fixed at true on every call, so callers cannot change them. The
            // boolean result comes from the deserialized body, not from the status code.
            var deleteNetworkResponse = await DeleteAsync($"v3/networks/{networkUid}?forceDelete=true&preventIfOcpp=true");
            return await ApiUtils.GetResponse<bool>(deleteNetworkResponse);

        }

        public async Task<InsertNetworkResponseContract> InsertNetwork(InsertNetworkRequestContract insertNetworkContract)
        {
            using var content = ApiUtils.CreateRequest<InsertNetworkRequestContract>(insertNetworkContract);
            // Every POST in this class passes true as PostAsync's third argument. What that flag
            // does is defined in BaseApiResource.
            var networkInsertResponse = await PostAsync($"v3/networks", content, true);
            return await ApiUtils.GetResponse<InsertNetworkResponseContract>(networkInsertResponse);
        }

        public async Task<IEnumerable<EvseContract>> GetEvses(string networkUid)
        {
            var getNetworkEvsesResponse = await GetAsync($"v3/networks/{networkUid}/evses");
            return await ApiUtils.GetResponse<IEnumerable<EvseContract>>(getNetworkEvsesResponse);
        }

        public async Task<NetworkContract> GetNetworkByEvse(string serialNumber)
        {
            var networkResponse = await GetAsync($"v3/evses/{serialNumber}/network");
            var network = await ApiUtils.GetResponse<NetworkContract>(networkResponse);
            return network;
        }

        public async Task ChangeMemberRole(string networkUid, string userEmail, MemberRoleChangeRequestContract memberRoleChangeRequestContract)
        {
            using var content = ApiUtils.CreateRequest<MemberRoleChangeRequestContract>(memberRoleChangeRequestContract);
            // Only the role-change contract travels in the PATCH body; the member it applies to is
            // named by networkUid and userEmail in the path.
            var memberRoleResponse = await PatchAsync($"v3/networks/{networkUid}/members/{userEmail}", content);
            await memberRoleResponse.AssertResponseIsSuccess();
        }

        public async Task UpdateNetwork(UpdateNetworkRequestContract updateNetworkRequestContract)
        {
            using var content = ApiUtils.CreateRequest<UpdateNetworkRequestContract>(updateNetworkRequestContract);
            // No network id appears in the URL, so the target network can be identified only
            // through the serialized contract.
            var updateNetworkResponse = await PutAsync($"v3/networks", content);
            await updateNetworkResponse.AssertResponseIsSuccess();
        }

        public async Task<bool> InsertMember(string networkUid, InsertMemberInNetworkRequestContract insertNetworkMemberContract)
        {
            using var content = ApiUtils.CreateRequest<InsertMemberInNetworkRequestContract>(insertNetworkMemberContract);
            var networkMemberResponse = await PostAsync($"v3/networks/{networkUid}/members", content, true);
            return await ApiUtils.GetResponse<bool>(networkMemberResponse);
        }

        public async Task<IEnumerable<UserNetworkWithStatsContract>> GetNetworkListAsync(string userEmail, bool? includeStats = true)
        {
            // A bool? interpolates as True or False, so the default gives ?includeStats=True.
            // Passing null leaves the parameter with no value, as includeStats=.
            var networkResponse = await GetAsync($"v3/users/{userEmail}/networks?includeStats={includeStats}");
            var userNetworks = await ApiUtils.GetResponse<IEnumerable<UserNetworkWithStatsContract>>(networkResponse);
            return userNetworks;
        }

        public async Task<NetworkContract> GetNetworkByUid(string uid)
        {
            // Addresses the network directly by uid with a trailing slash, whereas
            // GetNetworkByEvse reaches a network through an EVSE serial.
            var networkResponse = await GetAsync($"v3/networks/{uid}/");
            var network = await ApiUtils.GetResponse<NetworkContract>(networkResponse);
            return network;
        }

        public async Task<bool> InsertEvse(string networkUid, InsertWallBoxInNetworkRequestContract insertWallBoxInNetworkContract)
        {
            using var content = ApiUtils.CreateRequest<InsertWallBoxInNetworkRequestContract>(insertWallBoxInNetworkContract);
            var wallBoxInNetworkResponse = await PostAsync($"v3/networks/{networkUid}/evses", content, true);
            return await ApiUtils.GetResponse<bool>(wallBoxInNetworkResponse);
        }

        public async Task PairEvse(string networkUid, PairEvseToNetworkRequestContract requestContract)
        {
            using var content = ApiUtils.CreateRequest<PairEvseToNetworkRequestContract>(requestContract);
            var pairResult = await PostAsync($"v3/networks/{networkUid}/evses/pair", content, true);
            await pairResult.AssertResponseIsSuccess();
        }

        public async Task UpdateEcoType(string networkUid, EcoModeType type, UpdateEcoModeTypeRequestContract updateEcoModeTypeRequestContract = null)
        {
            using var content = ApiUtils.CreateRequest<UpdateEcoModeTypeRequestContract>(updateEcoModeTypeRequestContract);
            // The enum is cast to int, so the path carries its numeric value rather than its name.
            // The contract defaults to null and is passed to CreateRequest even then.
            var chargingOptimizationStrategyResponse = await PatchAsync($"v3/networks/{networkUid}/ecoModes/{(int)type}", content);
            await chargingOptimizationStrategyResponse.AssertResponseIsSuccess();
        }

        public async Task<IEnumerable<EvseContract>> GetMemberEvses(string networkUid, string userEmail)
        {
            var memberEvsesResponse = await GetAsync($"v3/networks/{networkUid}/members/{userEmail}/evses");
            return await ApiUtils.GetResponse<IEnumerable<EvseContract>>(memberEvsesResponse);
        }
    }
}
