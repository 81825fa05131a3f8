/*
 * Switches a wallbox to Solar recharge modality on networks whose eco mode is not Default. How the
 * device is reset depends on the eco mode. Dynamic rewrites the full configuration with a Dynamic
 * operating mode. SelfConsumption and SmartTariff write ExternallyManagedMode.Invalid. Any other
 * non-Default eco mode skips the device write. In every successful case the new modality is then
 * stored through the network service. Unmatched requests go to the successor, and exceptions
 * become Crash.
 */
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
    public class StandardHandler : ToggleEcoChainHandler
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        public StandardHandler(INetworkService networkService, IBleServiceWrapper bleServiceWrapper, ILogger logger) : base(networkService, logger)
        {
            _bleServiceWrapper = bleServiceWrapper;
        }

        public override async Task<ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality)
        {
            try
            {
                // A Solar request on a Default eco network is not handled here and is forwarded
                // down the chain.
                if (deviceRechargeModality == EvseRechargeModality.Solar && netWb.Network.NetworkAttributeDto.EcoModeType != EcoModeType.Default)
                {
                    _logger.LogDebug("entering into StandardHandler chain");

                    if (netWb.Network.NetworkAttributeDto.EcoModeType == EcoModeType.Dynamic)
                    {
                        // This mutates the caller's wallbox DTO before it is passed to
                        // WriteConfigurationAsync. The change remains on that object even if the
                        // write fails.
                        netWb.Wallbox.WallboxAttribute.OperationgMode = EVSEOperationgMode.Dynamic;
                        using var standaloneDynamicCts = BleServiceWrapper.GetCancellationTokenSource(netWb.Network.NetworkAttributeDto.NetworkType);
                        _logger.LogDebug("writing WriteConfigurationAsync to standard");
                        var result = await _bleServiceWrapper.WriteConfigurationAsync(netWb, standaloneDynamicCts);

                        // A failed configuration write returns DeviceError rather than Ko, and it
                        // skips the modality update.
                        if (result.State != ChargerServiceState.WriteConfigurationDone)
                        {
                            _logger.LogError("An error has occured {@Handler}: {@Error}", nameof(StandardHandler), result.ErrorMessage);
                            return ChargerToggleEcoModeState.DeviceError;
                        }
                        _logger.LogDebug("writing WriteConfigurationAsync to standard done");
                    }
                    else if (netWb.Network.NetworkAttributeDto.EcoModeType == EcoModeType.SelfConsumption || netWb.Network.NetworkAttributeDto.EcoModeType == EcoModeType.SmartTariff)
                    {
                        // This is the same layout restriction SmartTariffHandler applies, but here
                        // it only covers SmartTariff; SelfConsumption is accepted on any layout.
                        // The exception is caught below and reported as Crash.
                        if (netWb.Network.NetworkAttributeDto.EcoModeType == EcoModeType.SmartTariff && netWb.Network.NetworkAttributeDto.NetworkType != NetworkType.Balanced && netWb.Network.NetworkAttributeDto.NetworkType != NetworkType.MasterSlaveV2)
                            throw new NotSupportedException("Network layout not supported on smart tariff");

                        // The same mode value is written for both SelfConsumption and SmartTariff
                        // networks.
                        ExternallyManagedMode externallyManagedMode = ExternallyManagedMode.Invalid;
                        using var cancellationTokenSource = BleServiceWrapper.GetCancellationTokenSource(netWb.Network.NetworkAttributeDto.NetworkType);
                        var result = await _bleServiceWrapper.WriteExternallyManagedMode(externallyManagedMode, cancellationTokenSource);
                        if (result.State != ChargerServiceState.WriteExternallyManagedModeOk)
                        {
                            return ChargerToggleEcoModeState.Ko;
                        }
                    }

                    // This is reached after a successful Dynamic write, a successful externally
                    // managed write, or directly for a non-Default eco mode that needs no device
                    // write.
                    await UpdateEvseRechargeModality(netWb.Wallbox, deviceRechargeModality, netWb.Network.Uid);

                    return ChargerToggleEcoModeState.Ok;
                }
                return await Successor.HandleRequest(netWb, deviceRechargeModality);
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception} has occured {@Handler}", ex, nameof(StandardHandler));
                return ChargerToggleEcoModeState.Crash;
            }
        }
    }
}
