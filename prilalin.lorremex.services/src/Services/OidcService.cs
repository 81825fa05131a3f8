/*
 * Builds an IdentityModel OidcClient for the configured authority. Sign-in runs through the
 * injected web authenticator, and both login and logout return to the app's custom URI scheme.
 */
using prilalin.lorremex.common.Interfaces;
using IdentityModel.OidcClient;

namespace prilalin.lorremex.services.Services;

public class OidcService : IOidcService
{
    private readonly IWebAuthenticator _webAuthenticator;
    private readonly string _authorityUrl;

    public OidcService(IWebAuthenticator webAuthenticator, string authorityUrl)
    {
        _webAuthenticator = webAuthenticator;
        _authorityUrl = authorityUrl;
    }

    /// <summary>
    /// A new client is created on every call, and nothing is cached between calls.
    /// </summary>
    public OidcClient BuildOidcClient()
    {
        var options = new OidcClientOptions
        {
            Authority = _authorityUrl,
            ClientId = "YOUR_CLIENT_ID",
            Scope = "offline_access profile openid email prilalin.api",
            RedirectUri = "com.prilalin.ble://lorremexscheme",
            Browser = new WebAuthenticatorBrowser(_webAuthenticator),
            PostLogoutRedirectUri = "com.prilalin.ble://lorremexscheme"
        };
        OidcClient client = new OidcClient(options);
        return client;
    }
}
