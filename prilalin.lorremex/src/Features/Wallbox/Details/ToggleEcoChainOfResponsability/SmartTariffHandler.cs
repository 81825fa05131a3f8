/*
 * Switches a wallbox to Eco recharge modality when its network's eco mode is SmartTariff. It maps
 * the network layout to an externally managed mode, writes that mode to the charger over BLE, and
 * if the write succeeds, records the new modality through the network service. Requests that do
 * not match go to the successor handler. Any exception, including the one thrown for an
 * unsupported layout, is logged and returned as Crash.
 */
using System;
using System.Threading.Tasks;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using static prilalin.lorremex.common.Dtos.UpdateEvseRechargeModalityDto;

namespace prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability
{
    public class SmartTariffHandler : ToggleEcoChainHandler
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        public SmartTariffHandler(INetworkService networkService, IBleServiceWrapper bleServiceWrapper, ILogger logger) : base(networkService, logger)
        {
            _bleServiceWrapper = bleServiceWrapper;
        }

        public override async Task<ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality)
        {
            try
            {
                // Both conditions must hold. An Eco request on a SelfConsumption network, or a
                // Solar request on a SmartTariff network, falls through to the successor.
                if (deviceRechargeModality == EvseRechargeModality.Eco && netWb.Network.NetworkAttributeDto.EcoModeType == EcoModeType.SmartTariff)
                {
                    // Only Balanced and MasterSlaveV2 layouts have an externally managed eco mode
                    // here. Any other layout throws, which the catch below turns into Crash.
                    ExternallyManagedMode externallyManagedMode = netWb.Network.NetworkAttributeDto.NetworkType switch
                    {
                        NetworkType.Balanced => ExternallyManagedMode.ExternallyManagedEco,
                        NetworkType.MasterSlaveV2 => ExternallyManagedMode.ExternallyManagedMasterSlaveEco,
                        _ => throw new NotSupportedException("Network layout not supported on smart tariff")
                    };
                    // The token source is sized from the network layout and disposed when this
                    // branch ends.
                    using var cancellationTokenSource = BleServiceWrapper.GetCancellationTokenSource(netWb.Network.NetworkAttributeDto.NetworkType);
                    var result = await _bleServiceWrapper.WriteExternallyManagedMode(externallyManagedMode, cancellationTokenSource);
                    if (result.State == ChargerServiceState.WriteExternallyManagedModeOk)
                    {
                        // The backend modality is updated only after the device has accepted the
                        // mode, so a failed write leaves the stored modality unchanged.
                        await UpdateEvseRechargeModality(netWb.Wallbox, deviceRechargeModality, netWb.Network.Uid);

                        return ChargerToggleEcoModeState.Ok;
                    }
                    return ChargerToggleEcoModeState.Ko;
                }
                return await Successor.HandleRequest(netWb, deviceRechargeModality);
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception} has occured {@Handler}", ex, nameof(SmartTariffHandler));
                return ChargerToggleEcoModeState.Crash;
            }
        }


    }
}
