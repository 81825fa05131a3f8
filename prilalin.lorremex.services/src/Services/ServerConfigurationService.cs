/*
 * Reports whether the server is reachable by asking the configuration API resource, turning any
 * exception from that call into false so callers always get a plain yes or no.
 */
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services
{
    public class ServerConfigurationService : IServerConfigurationService
    {
        private readonly IServerConfigurationApiResource _serverConfigurationApiResource;

        public ServerConfigurationService(IServerConfigurationApiResource serverConfigurationApiResource)
        {
            _serverConfigurationApiResource = serverConfigurationApiResource;
        }

        public async Task<bool> IsOnline()
        {
            try
            {
                return await _serverConfigurationApiResource.IsOnline();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
