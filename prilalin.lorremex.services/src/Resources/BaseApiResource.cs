/*
 * Provides the shared HTTP layer for the API resource classes. Each token-based verb method first
 * makes sure the client carries a current bearer token, then sends through a Polly policy that
 * retries transient failures and turns host-resolution errors into ConnectivityException. Token
 * refresh reads and writes AccessToken and RefreshToken in secure storage and is serialized by one
 * static semaphore. The Authorization header lives on the HttpClient's default headers, so it
 * persists on that client until a later call replaces it.
 */
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using IdentityModel.OidcClient.Results;
using Polly;
using Polly.Extensions.Http;
using System.Security;

namespace prilalin.lorremex.services.Resources;

public class BaseApiResource
{
    private const byte MaxRetry = 2;
    private readonly HttpClient _httpClient;
    private readonly IOidcService _oidcService;
    private readonly ISecureStorage _secureStorage;

    /// <summary>
    /// The fallback is the outer policy and the retry the inner one: retries run first, and only an
    /// exception still escaping them reaches the fallback check.
    /// </summary>
    private readonly Polly.Wrap.AsyncPolicyWrap<HttpResponseMessage> _retryPolicy;

    // Semaphore to ensure only one thread is refreshing the token
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);

    protected BaseApiResource(HttpClient httpClient,
        IOidcService oidcService, ISecureStorage secureStorage)
    {
        _httpClient = httpClient;
        _oidcService = oidcService;

        // Any exception whose message contains "Unable to resolve host" is rethrown as
        // ConnectivityException; other exceptions and every returned response pass through
        // unchanged.
        var fallbackPolicy = Policy<HttpResponseMessage>
            .Handle<Exception>(exception => exception.Message.Contains("Unable to resolve host"))
            .FallbackAsync(_ => throw new ConnectivityException());

        // HandleTransientHttpError covers HttpRequestException, 5xx and 408 responses. Five
        // retries waiting times × 100 ms give waits of 100, 200, 300, 400 and 500 ms, so one call,
        // POST, PUT and PATCH bodies included, can be sent six times over about 1.5 s.
        var retryPolicy = HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(5, times => TimeSpan.FromMilliseconds(times * 100));

        _retryPolicy = fallbackPolicy.WrapAsync(retryPolicy);
        _secureStorage = secureStorage;
    }

    public async Task<HttpResponseMessage> GetAsync(string requestUri)
    {
        // The token check runs once, outside the policy, so every retry reuses the header set
        // here.
        await SetAuthorizationHeaderIfNeeded();

        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.GetAsync(requestUri);

            return response;
        });
    }
    
    public async Task<HttpResponseMessage> GetWithCustomAuthAsync(string requestUri)
    {
        // Replaces any bearer token with a fixed Authorization value added without validation;
        // because this changes the shared default headers, the next token-based call overwrites it
        // again.
        if (_httpClient.DefaultRequestHeaders.Contains("Authorization")) _httpClient.DefaultRequestHeaders.Remove("Authorization");
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "<debug-client-secret>");
        
        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.GetAsync(requestUri);

            return response;
        });
    }

    public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, bool useRetry = true)
    {
        await SetAuthorizationHeaderIfNeeded();

        // With useRetry false the request skips both retry and fallback, so a DNS failure surfaces
        // as the raw exception rather than as ConnectivityException.
        if (!useRetry) return await _httpClient.PostAsync(requestUri, content);

        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.PostAsync(requestUri, content);

            return response;
        });
    }

    public async Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content)
    {
        await SetAuthorizationHeaderIfNeeded();

        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.PutAsync(requestUri, content);

            return response;
        });
    }

    public async Task<HttpResponseMessage> PatchAsync(string requestUri, HttpContent content)
    {
        await SetAuthorizationHeaderIfNeeded();

        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.PatchAsync(requestUri, content);

            return response;
        });
    }

    public async Task<HttpResponseMessage> DeleteAsync(string requestUri)
    {
        await SetAuthorizationHeaderIfNeeded();

        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.DeleteAsync(requestUri);

            return response;
        });
    }

    // used when we dont wanna send the JWT
    public async Task<HttpResponseMessage> PostAnonymouslyAsync(string requestUri, HttpContent content)
    {
        // Skips the token check and header update, so no stored token is read or refreshed.
        return await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await _httpClient.PostAsync(requestUri, content);

            return response;
        });
    }

    private async Task SetAuthorizationHeaderIfNeeded()
    {
        // The semaphore is static, so refreshes from all resource instances wait on one lock; a
        // caller arriving during a refresh then reads the newly stored token.
        await SemaphoreSlim.WaitAsync();

        try
        {
            var accessToken = await _secureStorage.GetAsync("AccessToken");

            if (!TokenHelper.ValidToken(accessToken))
            {
                // Token is invalid or nearly expired, refresh it
                var oidcClient = _oidcService.BuildOidcClient();
                var refreshToken = await _secureStorage.GetAsync("RefreshToken");
                var result = await oidcClient.RefreshTokenAsync(refreshToken);

                // On failure the stored tokens stay as they were and AuthenticatonException leaves
                // the method.
                if (result.IsError)
                {
                    // Handle refresh error, possibly ask user to log in again
                    throw new AuthenticatonException("Cannot refresh token, please make a new login");
                }

                // Update secure storage with new tokens
                await _secureStorage.SetAsync("AccessToken", result.AccessToken!);
                await _secureStorage.SetAsync("RefreshToken", result.RefreshToken!);
                accessToken = result.AccessToken;
            }

            // Add or update the Authorization header
            if (_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                _httpClient.DefaultRequestHeaders.Remove("Authorization");

            _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
        }
        finally
        {
            // Released in finally so a failed refresh cannot leave the lock held and stall every
            // later call.
            SemaphoreSlim.Release();
        }
    }
}
