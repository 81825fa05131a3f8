using Serilog.Core;
using Serilog.Events;
using prilalin.lorremex.services.Helpers;

namespace prilalin.lorremex.SerilogEnricher;

public partial class UserInfosEnricher(ISecureStorageHelper secureStorageHelper) : ILogEventEnricher
{
    /// <summary>
    /// Kept so user details can be read from secure storage.
    /// </summary>
    private readonly ISecureStorageHelper _secureStorageHelper = secureStorageHelper;

    /// <summary>
    /// Adds the signed-in user's e-mail; an event logged before the login has none.
    /// </summary>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var email = _secureStorageHelper.GetCurrentUserEmailAsync().GetAwaiter().GetResult();
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("UserEmail", email));
    }
}
