/*
 * Declares configuration checks that return ConfigurationTreeValidationResult; only the
 * network-wide check is awaitable, and its wallbox sequence defaults to null. Layout validity is a
 * plain boolean.
 */
using prilalin.lorremex.common.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface INetworkConfigurationService
    {
        ConfigurationTreeValidationResult IsConfigurationEvseValid(IWallboxDto wallboxDto, uint SCCLimit);

        Task<ConfigurationTreeValidationResult> IsConfigurationValid(NetworkDto network, IEnumerable<IWallboxDto> wallboxes = null);

        bool IsChosenLayoutValid(NetworkDto network);
    }
}
