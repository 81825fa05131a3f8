/*
 * Starts web authentication at url with callbackUrl and returns a custom result type.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface IWebAuthenticator
{
    Task<CustomWebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl);
}
