/*
 * Fetches device profiles, one by name or all of them, with GET calls through the base class's
 * token and retry handling, and hands each response to ApiUtils.GetResponse for the typed result.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class DeviceProfileApiResource : BaseApiResource, IDeviceProfileApiResource
{
    public DeviceProfileApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage)
        : base(httpClient, oidcService, secureStorage)
    {
    }

    public async Task<DeviceProfileContract> GetByName(string name)
    {
        // The name is placed in the path as given; no encoding happens here.
        var deviceProfileResponse = await GetAsync($"v3/deviceProfiles/{name}");

        return await ApiUtils.GetResponse<DeviceProfileContract>(deviceProfileResponse);
    }
    
    public async Task<IEnumerable<DeviceProfileContract>> GetAll()
    {
        var deviceProfilesResponse = await GetAsync("v3/deviceProfiles");

        return await ApiUtils.GetResponse<IEnumerable<DeviceProfileContract>>(deviceProfilesResponse);
    }
}
