/*
 * Client for the RFID card routes, reaching cards through a network, through a user, or directly
 * through a card or EVSE serial. Reads deserialize the body with ApiUtils.GetResponse into
 * contract lists or, in one case, a string array. Writes serialize a contract with
 * ApiUtils.CreateRequest, send it through the inherited POST, PUT or DELETE helpers and pass the
 * response to AssertResponseIsSuccess. Creating and deleting a card go through its network, while
 * linking, unlinking and updating address the card by serial alone.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Requests;

namespace prilalin.lorremex.services.Resources
{
    public class RfidResource : BaseApiResource, IRfidResource
    {
        public RfidResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage) { }

        public async Task<IEnumerable<RFIDResponseContract>> GetNetworkRfids(string networkUid)
        {
            var getRfidsResponse = await GetAsync($"v3/networks/{networkUid}/rfids");
            return await ApiUtils.GetResponse<IEnumerable<RFIDResponseContract>>(getRfidsResponse);
        }

        public async Task<IEnumerable<RFIDResponseContract>> GetUserNetworkRfids(string networkUid, string userEmail)
        {
            var response = await GetAsync($"v3/networks/{networkUid}/members/{userEmail}/rfids");
            return await ApiUtils.GetResponse<IEnumerable<RFIDResponseContract>>(response);
        }

        public async Task<string[]> GetRfidEvses(string networkUid, string serial)
        {
            // Unlike the other reads, the body is deserialized into a plain string array rather
            // than a contract type.
            var response = await GetAsync($"v3/networks/{networkUid}/rfids/{serial}/evses");
            return await ApiUtils.GetResponse<string[]>(response);
        }

        public async Task<RFIDResponseContract> GetRfid(string serialNumber)
        {
            // Looks the card up by serial alone, with no network in the path; UpdateRfid uses the
            // same trailing-slash form.
            var response = await GetAsync($"v3/rfids/{serialNumber}/");
            return await ApiUtils.GetResponse<RFIDResponseContract>(response);
        }

        public async Task<IEnumerable<DeviceProfileContract>> GetRfidSupportedDeviceProfilesAsync()
        {
            // Takes no arguments. The filter is the fixed query supportForRfids=true, applied by
            // the server rather than here.
            var response = await GetAsync("v3/deviceProfiles?supportForRfids=true");
            return await ApiUtils.GetResponse<IEnumerable<DeviceProfileContract>>(response);
        }

        public async Task<IEnumerable<RFIDResponseContract>> GetEvseRfids(string serialNumber)
        {
            var rfidsResponse = await GetAsync($"v3/evses/{serialNumber}/rfids");
            return await ApiUtils.GetResponse<IEnumerable<RFIDResponseContract>>(rfidsResponse);
        }

        public async Task<IEnumerable<RFIDResponseContract>> GetUserWallboxRfids(string userEmail, string wallBoxSerialNumber)
        {
            // The wallbox serial narrows the user's card list through the query string;
            // GetUserRfids uses the same route without it.
            var getRfidsResponse = await GetAsync($"v3/users/{userEmail}/rfids?serialNumber={wallBoxSerialNumber}");
            return await ApiUtils.GetResponse<IEnumerable<RFIDResponseContract>>(getRfidsResponse);
        }

        public async Task<IEnumerable<RFIDResponseContract>> GetUserRfids(string userEmail)
        {
            var response = await GetAsync($"v3/users/{userEmail}/rfids");
            return await ApiUtils.GetResponse<IEnumerable<RFIDResponseContract>>(response);
        }

        public async Task RemoveEvseFromRfid(string rfidSerial, string evseSerialNumber)
        {
            // Unlinks one EVSE from a card; AddEvseToRfid is its counterpart and posts to the same
            // evses collection under the card.
            var removeEvseResponse = await DeleteAsync($"v3/rfids/{rfidSerial}/evses/{evseSerialNumber}");
            await removeEvseResponse.AssertResponseIsSuccess();
        }

        public async Task DeleteRfid(string networkUid, string rfidSerialNumber)
        {
            // Deletion is scoped to the network named in the path, while the card itself is picked
            // by rfidSerialNumber.
            var deleteRfidResponse = await DeleteAsync($"v3/networks/{networkUid}/rfids/{rfidSerialNumber}");
            await deleteRfidResponse.AssertResponseIsSuccess();
        }

        public async Task AddEvseToRfid(string rfidSerial, AddEvseToRfidRequestContract rfidEvseRequest)
        {
            using var content = ApiUtils.CreateRequest<AddEvseToRfidRequestContract>(rfidEvseRequest);
            var response = await PostAsync($"v3/rfids/{rfidSerial}/evses", content, true);
            await response.AssertResponseIsSuccess();
        }

        public async Task CreateRfid(string networkUid, RFIDContract rfidContract)
        {
            using var content = ApiUtils.CreateRequest<RFIDContract>(rfidContract);
            // Posts to the network's rfids collection and returns nothing, so a caller that needs
            // the stored card must read it back, for example with GetRfid.
            var createResponse = await PostAsync($"v3/networks/{networkUid}/rfids", content, true);
            await createResponse.AssertResponseIsSuccess();
        }

        public async Task UpdateRfid(string rfidSerial, UpdateRFIDRequest updateRfidRequest)
        {
            using var content = ApiUtils.CreateRequest<UpdateRFIDRequest>(updateRfidRequest);
            var updateResponse = await PutAsync($"v3/rfids/{rfidSerial}/", content);
            await updateResponse.AssertResponseIsSuccess();
        }
    }
}
