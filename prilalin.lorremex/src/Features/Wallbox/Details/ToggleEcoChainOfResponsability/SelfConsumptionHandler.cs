using System;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using static prilalin.lorremex.common.Dtos.UpdateEvseRechargeModalityDto;

namespace prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability
{
    /// <summary>
    /// Handles a switch to self consumption: the device is put in its self-consumption operating
    /// mode, the counterpart of the dynamic mode StandardHandler writes back. A smart tariff
    /// network has no self consumption, so its requests go on down the chain.
    /// </summary>
    public class SelfConsumptionHandler : ToggleEcoChainHandler
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        public SelfConsumptionHandler(INetworkService networkService, IBleServiceWrapper bleServiceWrapper, ILogger logger) : base(networkService, logger)
        {
            _bleServiceWrapper = bleServiceWrapper;
        }

        public override async Task<ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality)
        {
            try
            {
                if (deviceRechargeModality == EvseRechargeModality.SelfConsumption && netWb.Network.NetworkAttributeDto.EcoModeType != EcoModeType.SmartTariff)
                {
                    _logger.LogDebug("entering into SelfConsumptionHandler chain");

                    // As in StandardHandler, the mode is set on the shared DTO, because the whole
                    // configuration is written.
                    netWb.Wallbox.WallboxAttribute.OperationgMode = EVSEOperationgMode.SelfConsumptionMode;
                    using var cancellationTokenSource = BleServiceWrapper.GetCancellationTokenSource(netWb.Network.NetworkAttributeDto.NetworkType);
                    var result = await _bleServiceWrapper.WriteConfigurationAsync(netWb, cancellationTokenSource);

                    // The backend hears of the change only once the device took it.
                    if (result.State != ChargerServiceState.WriteConfigurationDone)
                    {
                        _logger.LogError("An error has occured {@Handler}: {@Error}", nameof(SelfConsumptionHandler), result.ErrorMessage);
                        return ChargerToggleEcoModeState.ChargerWriteConfigurationError;
                    }

                    await UpdateEvseRechargeModality(netWb.Wallbox, deviceRechargeModality, netWb.Network.Uid);

                    return ChargerToggleEcoModeState.Success;
                }
                return await Successor.HandleRequest(netWb, deviceRechargeModality);
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception} has occured {@Handler}", ex, nameof(SelfConsumptionHandler));
                return ChargerToggleEcoModeState.GenericError;
            }
        }
    }
}
