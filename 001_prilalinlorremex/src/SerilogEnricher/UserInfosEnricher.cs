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
}
