/*
 * Lists CpoContract records for a device profile and posts an EVSE to a named CPO's evses
 * collection, both through the bearer-token base methods.
 */
using System.Net.Http.Json;
using System.Text.Json;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class CpoApiResource : BaseApiResource, ICpoApiResource
{
    public CpoApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(
        httpClient, oidcService, secureStorage)
    {
    }

    public async Task<IEnumerable<CpoContract>> GetCpos(string deviceProfileName)
    {
        // onlyVisible=true is fixed, so this method never asks for hidden entries.
        var cposResponse = await GetAsync($"v3/cpos?deviceProfileName={deviceProfileName}&onlyVisible=true");

        return await ApiUtils.GetResponse<IEnumerable<CpoContract>>(cposResponse);
    }

    public async Task AddEvseToCpo(string cpoName, AddEvseToCpoRequestContract evseToCpoRequestContract)
    {
        // The content is disposed when the method ends, after the POST and any retries have
        // finished; the success check returns no value.
        using var requestContent = ApiUtils.CreateRequest(evseToCpoRequestContract);

        var addEvseToCpoResponse =
            await PostAsync($"v3/cpos/{cpoName}/evses", requestContent);

        await ApiUtils.AssertResponseIsSuccess(addEvseToCpoResponse);
    }
}
