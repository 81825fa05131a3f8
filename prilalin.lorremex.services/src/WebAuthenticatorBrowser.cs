/*
 * Lets OidcClient run its browser step through IWebAuthenticator. It opens the start URL, waits
 * for the end URL, and rebuilds a raw callback URL from the returned properties for OidcClient to
 * parse. Any exception becomes an UnknownError result instead of propagating.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using System.Web;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.services;

class WebAuthenticatorBrowser : IBrowser
{
    private readonly IWebAuthenticator _webAuthenticator;

    public WebAuthenticatorBrowser(IWebAuthenticator webAuthenticator)
    {
        _webAuthenticator = webAuthenticator;
    }

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            var authResult = await _webAuthenticator.AuthenticateAsync(
                new Uri(options.StartUrl),
                new Uri(options.EndUrl));

            var resultUrl = ToRawIdentityUrl(options.EndUrl, authResult);

            return new BrowserResult
            {
                Response = resultUrl
            };
        }
        catch (Exception ex)
        {
            return new BrowserResult
            {
                ResultType = BrowserResultType.UnknownError,
                Error = ex.ToString()
            };
        }
    }

    public string ToRawIdentityUrl(string redirectUrl, CustomWebAuthenticatorResult result)
    {
        var parameters = result.Properties.Select(pair => pair.Key + "=" + pair.Value);
        var values = String.Join("&", parameters);

        return redirectUrl + "#" + values;
    }
}
