/*
 * Reads, creates and removes network maintenance records. Lookups go by EVSE serial number as a
 * query parameter or by network UID in the path; creation posts a request contract and returns a
 * boolean from the response, and removal only checks for success.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class MaintenanceApiResource : BaseApiResource, IMaintenanceApiResource
{
    public MaintenanceApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(
        httpClient, oidcService, secureStorage)
    {
    }

    public async Task<NetworkInMaintenanceContract?> GetNetworkInMaintenanceBySerialNumber(string serialNumber)
    {
        // The serial number is a query filter here, while GetNetworkInMaintenanceByUid uses a path
        // segment; only this lookup is declared as possibly returning null.
        var response =
            await GetAsync($"v3/maintenances?serialNumber={serialNumber}");

        return await ApiUtils.GetResponse<NetworkInMaintenanceContract>(response);
    }

    public async Task<NetworkInMaintenanceContract> GetNetworkInMaintenanceByUid(string uid)
    {
        var response =
            await GetAsync($"v3/maintenances/{uid}");

        return await ApiUtils.GetResponse<NetworkInMaintenanceContract>(response);
    }

    public async Task<bool> PutNetworkInMaintenance(PutNetworkInMaintenanceRequestContract putNetworkInMaintenanceRequestContract)
    {
        using var requestContent = ApiUtils.CreateRequest(putNetworkInMaintenanceRequestContract);

        // Sent with the default retry, so a transient failure can resend the same creation
        // request.
        var response = await PostAsync("v3/maintenances", requestContent);

        return await ApiUtils.GetResponse<bool>(response);
    }

    public async Task RemoveMaintenance(string networkUid)
    {
        var response = await DeleteAsync($"v3/maintenances/{networkUid}");

        await ApiUtils.AssertResponseIsSuccess(response);
    }
}
