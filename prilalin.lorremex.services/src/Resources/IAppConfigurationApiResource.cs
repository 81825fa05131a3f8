/*
 * Fetches the app configuration contract asynchronously, with no parameters.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface IAppConfigurationApiResource
{
    Task<AppConfigurationContract> GetAppConfiguration();
}
