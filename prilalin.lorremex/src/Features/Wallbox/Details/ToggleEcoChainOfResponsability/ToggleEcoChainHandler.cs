/*
 * Base type for the eco-toggle chain. Each handler either processes a request itself or passes it
 * to its Successor, and can use the shared helper that stores the new recharge modality via the
 * network service.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using static prilalin.lorremex.common.Dtos.UpdateEvseRechargeModalityDto;

namespace prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability
{
    public abstract class ToggleEcoChainHandler
    {
        /// <summary>
        /// Successor stays null until SetSuccessor is called, so the chain must be wired before
        /// HandleRequest is invoked.
        /// </summary>
        protected ToggleEcoChainHandler Successor;
        protected INetworkService _networkService;
        protected ILogger _logger;

        public abstract Task<common.Constants.ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality);

        protected ToggleEcoChainHandler(INetworkService networkService, ILogger logger)
        {
            _networkService = networkService;
            _logger = logger;
        }

        public void SetSuccessor(ToggleEcoChainHandler successor)
        {
            Successor = successor;
        }

        protected async Task UpdateEvseRechargeModality(IWallboxDto dto, EvseRechargeModality deviceRechargeModality, string networkUid)
        {
            // The wallbox is identified by its serial number within the given network uid, and the
            // modality is sent with the flag set to false.
            await _networkService.UpdateEvseRechargeModality(dto.SerialNumber, new UpdateEvseRechargeModalityDto(deviceRechargeModality, false), networkUid);
        }
    }
}
