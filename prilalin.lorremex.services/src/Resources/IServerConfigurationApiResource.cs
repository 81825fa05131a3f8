/*
 * Asynchronously returns a bool for whether the server is online.
 */
namespace prilalin.lorremex.services.Resources;

public interface IServerConfigurationApiResource
{
    Task<bool> IsOnline();
}
