/*
 * Declares one synchronous method that builds and returns an IdentityModel OidcClient.
 */
using IdentityModel.OidcClient;

namespace prilalin.lorremex.services.Services
{    
    public interface IOidcService
    {
        OidcClient BuildOidcClient();
    }
}
