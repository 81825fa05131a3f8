/*
 * Wraps the EVSE endpoints: reading state, tokens, operator and details by serial number, writing
 * attributes with PUT or PATCH, registering, pairing, maintenance flags and OTA assignment.
 * Methods that send data build content with ApiUtils.CreateRequest and dispose it after the call;
 * calls that return nothing end with ApiUtils.AssertResponseIsSuccess, and the rest read a typed
 * body through ApiUtils.GetResponse. Every call goes through the base class, so each first checks
 * or refreshes the bearer token and then runs under the retry policy.
 */
using System.Net.Http.Json;
using System.Text.Json;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class EvseApiResource : BaseApiResource, IEvseApiResource
{
    public EvseApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(
        httpClient, oidcService, secureStorage)
    {
    }

    public async Task RemoveUserEvseRelation(string networkUid, string userEmail, string serialNumber)
    {
        // Network UID, email and serial number all go into the path as given, with no encoding
        // step here.
        var removeResponse = await DeleteAsync($"v3/networks/{networkUid}/members/{userEmail}/evses/{serialNumber}");

        await ApiUtils.AssertResponseIsSuccess(removeResponse);
    }

    public async Task<bool> IsEvseRemotelyActive(string serialNumber)
    {
        var response = await GetAsync($"v3/evses/{serialNumber}/active");

        return await ApiUtils.GetResponse<bool>(response);
    }

    public async Task<IEnumerable<SocketTokenDto>> GetEvseTokens(string serialNumber)
    {
        var response = await GetAsync($"v3/evses/{serialNumber}/tokens");

        return await ApiUtils.GetResponse<IEnumerable<SocketTokenDto>>(response);
    }

    public async Task UpdateEvseAttributes(string serialNumber, UpdateEvseRequestContract req)
    {
        using var requestContent = ApiUtils.CreateRequest(req);

        var updateEvseResponse = await PutAsync($"v3/evses/{serialNumber}", requestContent);

        await ApiUtils.AssertResponseIsSuccess(updateEvseResponse);
    }
    
   
    /// <summary>
    /// The type parameter lets any subtype of PatchEvseRequestContract reach CreateRequest with its
    /// own static type; the body goes out as PATCH, while UpdateEvseAttributes sends PUT to the
    /// same path.
    /// </summary>
    public async Task PatchEvseAttributes<T>(string serialNumber, T req) where T : PatchEvseRequestContract
    {
        using var requestContent = ApiUtils.CreateRequest(req);

        var patchEvseResponse = await PatchAsync($"v3/evses/{serialNumber}", requestContent);

        await ApiUtils.AssertResponseIsSuccess(patchEvseResponse);
    }

    public async Task UpdateEvseAttributesWhenPairing(string serialNumber, UpdateEvseRequestContract req)
    {
        using var requestContent = ApiUtils.CreateRequest(req);

        // Same body type as UpdateEvseAttributes, but sent to the /pair sub-path.
        var pairEvseResponse = await PutAsync($"v3/evses/{serialNumber}/pair", requestContent);

        await ApiUtils.AssertResponseIsSuccess(pairEvseResponse);
    }

    public async Task<EvseContract> GetEvseBySerial(string serialNumber)
    {
        var evseResponse =
            await GetAsync($"v3/evses/{serialNumber}");

        return await ApiUtils.GetResponse<EvseContract>(evseResponse);
    }

    public async Task RegisterEvse(RegisterEvseRequestContract registerEvseRequestContract)
    {
        using var requestContent = ApiUtils.CreateRequest(registerEvseRequestContract);

        var addEvseResponse = await PostAsync("v3/evses", requestContent);

        await ApiUtils.AssertResponseIsSuccess(addEvseResponse);
    }

    public async Task<bool> IsEvseInMaintenance(string serialNumber)
    {
        var response = await GetAsync($"v3/evses/{serialNumber}/maintenance");

        return await ApiUtils.GetResponse<bool>(response);
    }

    public async Task DeleteEvseCpo(string serialNumber)
    {
        // Sends DELETE to the same cpo path that GetEvseCpo reads with GET.
        var response = await DeleteAsync($"v3/evses/{serialNumber}/cpo");
        
        await ApiUtils.AssertResponseIsSuccess(response);
    }
    
    public async Task<DeviceVersionContract> AssignOta(string serialNumber, AssignOtaToDeviceRequestContract contract)
    {
        using var requestContent = ApiUtils.CreateRequest(contract);

        // Unlike the other writes here, this PUT reads a DeviceVersionContract back from the
        // response.
        var response = await PutAsync($"v3/evses/{serialNumber}/otas", requestContent);

        return await ApiUtils.GetResponse<DeviceVersionContract>(response);
    }

    public async Task<CpoContract?> GetEvseCpo(string serialNumber)
    {
        var evseAssignmentResponse = await GetAsync($"v3/evses/{serialNumber}/cpo");

        // The return type is nullable while GetResponse is asked for CpoContract; what comes back
        // when no operator is set depends on ApiUtils.GetResponse.
        return await ApiUtils.GetResponse<CpoContract>(evseAssignmentResponse);
    }

    public async Task RemoveEvseInMaintenance(string serialNumber)
    {
        // Sends DELETE to the same maintenance path that IsEvseInMaintenance reads with GET.
        var response = await DeleteAsync($"v3/evses/{serialNumber}/maintenance");

        await ApiUtils.AssertResponseIsSuccess(response);
    }

    public async Task<bool> PutEvseInMaintenance(string networkUid, string serialNumber)
    {
        // Posted with no body under the default useRetry, so transient errors can send it up to
        // six times; the boolean result is read from the response.
        var response = await PostAsync($"v3/networks/{networkUid}/evses/{serialNumber}/maintenance", null!);
        
        return await ApiUtils.GetResponse<bool>(response);
    }

    public async Task UpdateEvseRechargeModality(string serialNumber, UpdateEvseRechargeModalityContract contract)
    {
        using var requestContent = ApiUtils.CreateRequest(contract);

        var evseResponse = await PutAsync($"v3/evses/{serialNumber}/rechargeModality", requestContent);

        await ApiUtils.AssertResponseIsSuccess(evseResponse);
    }
}
