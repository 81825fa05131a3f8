/*
 * Registers a new identity user. The request contract becomes HTTP content, is posted without a
 * bearer token, and the reply is read back as a UserContract.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Resources;

public class AuthApiResource : BaseApiResource, IAuthApiResource
{
    public AuthApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage)
        : base(httpClient, oidcService, secureStorage)
    {
    }
    
    public async Task<UserContract> CreateIdentityUserAsync(RegisterUserRequestContract userRequestContract)
    {
        using var requestContent = ApiUtils.CreateRequest(userRequestContract);

        // PostAnonymouslyAsync reads and refreshes no stored token first, yet the call still runs
        // under the retry and host-resolution fallback policy.
        var userCreationResponse =
            await PostAnonymouslyAsync("v3/users/register", requestContent);

        return await ApiUtils.GetResponse<UserContract>(userCreationResponse);
    }
   
}
