using System;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using static prilalin.lorremex.common.Dtos.UpdateEvseRechargeModalityDto;

namespace prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability
{
    /// <summary>
    /// Last handler of the chain: the requests no handler before it took need no device write (for
    /// example standard charging on a network without an eco setting), so only the backend records
    /// the new modality.
    /// </summary>
    public class DefaultHandler : ToggleEcoChainHandler
    {
        public DefaultHandler(INetworkService networkService, ILogger logger) : base(networkService, logger)
        {
        }

        public override async Task<ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality)
        {
            try
            {
                _logger.LogDebug("entering into DefaultHandler chain");
                await UpdateEvseRechargeModality(netWb.Wallbox, deviceRechargeModality, netWb.Network.Uid);

                return ChargerToggleEcoModeState.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception} has occured {@Handler}", ex, nameof(DefaultHandler));
                return ChargerToggleEcoModeState.GenericError;
            }
        }
    }
}
