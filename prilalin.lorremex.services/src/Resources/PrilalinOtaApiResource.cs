/*
 * Fetches OTA metadata for device profiles, EVSEs and CPOs and downloads an OTA package as raw
 * bytes, all through bearer-token GET calls with retry.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class PrilalinOtaApiResource : BaseApiResource, IPrilalinOtaApiResource
{
    public PrilalinOtaApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(
        httpClient, oidcService, secureStorage)
    {
    }

    public async Task<OtaContract> GetDefaultOtaDetail(string deviceProfileName, bool isAutoUpdateMode)
    {
        // The boolean is interpolated as "True" or "False", so the query reads
        // isAutoUpdateMode=True or isAutoUpdateMode=False.
        var response =
            await GetAsync($"v3/dazeotas/default/{deviceProfileName}?isAutoUpdateMode={isAutoUpdateMode}");
        return await ApiUtils.GetResponse<OtaContract>(response);
    }
    
    public async Task<byte[]> DownloadOTAById(string updateId)
    {
        var response = await GetAsync($"v3/prilalinOtas/downloadota/{updateId}");
        // An error status throws here, so an error response body never comes back as the
        // firmware bytes.
        response.EnsureSuccessStatusCode();
        // The whole package is buffered into one array in memory.
        return await response.Content.ReadAsByteArrayAsync();
    }

    public async Task<OtaContract> GetEvseAssignedOtaDefaultOtaDetail(string serialNumber)
    {
        var otaResponse = await GetAsync($"v3/evses/{serialNumber}/assignedOta");

        return await ApiUtils.GetResponse<OtaContract>(otaResponse);
    }

    public async Task<IEnumerable<OtaContract>> GetCpoOtasDetail(string cpoName, string[]? deviceProfileNames = null)
    {
        // Each profile name adds its own deviceProfileNames parameter: cpoName "x" with ["A","B"]
        // gives v3/cpos/x/otas?deviceProfileNames=A&deviceProfileNames=B&, and a null or empty
        // array leaves v3/cpos/x/otas?.
        var url = $"v3/cpos/{cpoName}/otas?";
        
        foreach (var item in deviceProfileNames ?? Array.Empty<string>())
        {
            url += $"deviceProfileNames={item}&";
        }

        var otaResponse = await GetAsync(url);

        return await ApiUtils.GetResponse<IEnumerable<OtaContract>>(otaResponse);
    }
    
}
