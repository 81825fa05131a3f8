namespace prilalin.lorremex.common.Interfaces;

/// <summary>
/// The query values that the authentication flow returned on its callback URL.
/// </summary>
public class CustomWebAuthenticatorResult
{
    public CustomWebAuthenticatorResult(IDictionary<string, string> properties)
    {
        Properties = properties;
    }

    public IDictionary<string, string> Properties { get; }
}
