/*
 * Fetches the OTA configuration contract asynchronously, with no parameters.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface IOtaConfigurationApiResource
{
    Task<OtaConfigurationContract> GetOtaConfiguration();
}
