/*
 * Posts a sync request to the v1 RPC route, the only v1 call among these resources, and returns
 * the deserialized SyncResponseContract. Any exception from building, sending or reading is logged
 * and then rethrown, so callers still see the failure.
 */
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.services.Resources
{
    public class SynchronizationApiResource : BaseApiResource, ISynchronizationApiResource
    {
        private readonly ILogger _logger;
        public SynchronizationApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage, ILogger logger) : base(
            httpClient, oidcService, secureStorage)
        {
            _logger = logger;
        }

        public async Task<SyncResponseContract> Sync(SyncRequestContract syncRequestContract)
        {
            try
            {
                // Content creation sits inside the try, so serialization failures are logged as
                // well.
                using var content = ApiUtils.CreateRequest<SyncRequestContract>(syncRequestContract);
                var response = await PostAsync($"v1/rpc/Sync", content, true);
                var responseContent = await ApiUtils.GetResponse<SyncResponseContract>(response);

                return responseContent;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "An error has occured");
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
    }
}
