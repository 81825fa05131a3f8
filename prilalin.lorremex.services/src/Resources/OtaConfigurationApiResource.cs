/*
 * Fetches the OTA configuration list and returns its one entry, so the endpoint's collection must
 * hold exactly one item for the call to succeed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources
{
    public class OtaConfigurationApiResource: BaseApiResource, IOtaConfigurationApiResource
    {
        public OtaConfigurationApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage) { }

        public async Task<OtaConfigurationContract> GetOtaConfiguration()
        {
            var response = await GetAsync($"v3/otaconfigurations/");
            var otaConfigurationContract = await ApiUtils.GetResponse<IEnumerable<OtaConfigurationContract>>(response);
            // Single throws InvalidOperationException on an empty list or on more than one
            // element, and ArgumentNullException if the deserialized value is null; no fallback is
            // applied.
            var allowedOtaConfiguration = otaConfigurationContract.Single();
            return allowedOtaConfiguration;
        }
    }
}
