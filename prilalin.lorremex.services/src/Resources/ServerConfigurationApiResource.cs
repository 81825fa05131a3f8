/*
 * Asks the backend whether it reports itself online. It takes only an HttpClient and calls it
 * directly, not through BaseApiResource, so the relative URL needs the client's BaseAddress to be
 * set.
 */
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Utils;
using Polly;
using Polly.Retry;

namespace prilalin.lorremex.services.Resources
{
    public class ServerConfigurationApiResource : IServerConfigurationApiResource
    {
        private readonly HttpClient _httpClient;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        public ServerConfigurationApiResource(HttpClient httpClient)
        {
            _httpClient = httpClient;
            // A non-OK status or any exception triggers a retry, up to 3 retries after the first
            // attempt. The waits are 1×100, 2×100 and 3×100 ms, so a call makes at most four
            // requests with 600 ms of delay.
            _retryPolicy = Policy.HandleResult<HttpResponseMessage>(r => r.StatusCode != System.Net.HttpStatusCode.OK).Or<Exception>().WaitAndRetryAsync(3, times => TimeSpan.FromMilliseconds(times * 100));
        }

        public async Task<bool> IsOnline()
        {
            var response = await _retryPolicy.ExecuteAsync(async () => await _httpClient.GetAsync($"v3/serverConfigurations/isOnline"));
            // Once the retries run out on a non-OK response, Polly returns that last response and
            // this method reports false. An exception on the final attempt is rethrown instead.
            if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
            {
                return false;
            }

            var content = await ApiUtils.GetResponse<ServerOnlineResponseContract>(response);
            return content.IsOnline;
        }
    }
}
