/*
 * Fetches the app configuration with a GET to v3/appconfigurations/ through the base resource,
 * decodes the body as a list of contracts and returns its one element.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Resources
{
    public class AppConfigurationApiResource : BaseApiResource, IAppConfigurationApiResource
    {
        public AppConfigurationApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage)
            : base(httpClient, oidcService, secureStorage)
        {

        }

        public async Task<AppConfigurationContract> GetAppConfiguration()
        {
            var httpResponse = await this.GetAsync("v3/appconfigurations/");

            var consumedItems = await ApiUtils.GetResponse<IEnumerable<AppConfigurationContract>>(httpResponse);

            // Single throws when the list is empty or holds more than one item, so the endpoint
            // must return exactly one configuration.
            var appConfigData = consumedItems.Single();

            return appConfigData;

        }

    }
}
