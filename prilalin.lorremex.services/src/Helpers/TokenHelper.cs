using System.IdentityModel.Tokens.Jwt;

namespace prilalin.lorremex.services.Helpers;

public static class TokenHelper
{
    /// <summary>
    /// A token this close to its expiry is refreshed before it is sent.
    /// </summary>
    private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);

    /// <summary>
    /// False for a missing or unreadable token, and for one that expires within the margin.
    /// </summary>
    public static bool ValidToken(string accessToken)
    {
        var handler = new JwtSecurityTokenHandler();
        if (string.IsNullOrEmpty(accessToken) || !handler.CanReadToken(accessToken))
            return false;

        return handler.ReadJwtToken(accessToken).ValidTo > DateTime.UtcNow.Add(ExpiryMargin);
    }
}
