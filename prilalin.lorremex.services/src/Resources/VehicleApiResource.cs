/*
 * Wraps the remote vehicle endpoints. Create posts to v3/vehicles/ and decodes the returned
 * vehicle, and get decodes one vehicle by id. Update and delete are checked only for success.
 * Request bodies are built by ApiUtils.CreateRequest and disposed after the call.
 */
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Resources
{
    public class VehicleApiResource : BaseApiResource, IVehicleApiResource
    {
        public VehicleApiResource(HttpClient httpClient, Services.IOidcService oidcService, common.Interfaces.ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage)
        {
        }

        public async Task<VehicleContract> CreateVehicle(VehicleAttributesContract contract)
        {
            using var content = ApiUtils.CreateRequest(contract);

            return await ApiUtils.GetResponse<VehicleContract>(await PostAsync($"v3/vehicles/", content, true));
        }

        public async Task DeleteVehicle(string vehicleId)
        {
            await ApiUtils.AssertResponseIsSuccess(await DeleteAsync($"v3/vehicles/{vehicleId}"));
        }

        public async Task<VehicleContract> GetVehicle(string vehicleId)
        {
            return await ApiUtils.GetResponse<VehicleContract>(await GetAsync($"v3/vehicles/{vehicleId}"));
        }

        /// <summary>
        /// Sends a PATCH rather than a PUT, unlike UpdateUser, and the body is the same attributes
        /// contract used for creation.
        /// </summary>
        public async Task UpdateVehicle(string vehicleId, VehicleAttributesContract contract)
        {
            using var content = ApiUtils.CreateRequest(contract);

            await ApiUtils.AssertResponseIsSuccess(await PatchAsync($"v3/vehicles/{vehicleId}", content));
        }
    }
}
