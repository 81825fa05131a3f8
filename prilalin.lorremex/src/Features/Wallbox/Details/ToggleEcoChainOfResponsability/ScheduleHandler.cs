/*
 * One link of the eco-mode toggle chain. It takes a Scheduling request on a network that is not on
 * a smart tariff, writes the scheduled-charging externally managed mode to the wallbox over
 * Bluetooth, and then records the new modality through the base class. Any other request goes to
 * Successor. The successor call sits inside this try, so exceptions from later links also come
 * back as GenericError.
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
    /// <summary>
    /// Handles a switch to scheduled charging: the device is handed to the network's time slots
    /// through its externally managed mode. On a smart tariff network the schedule comes from the
    /// tariff, so SmartTariffHandler takes the request instead.
    /// </summary>
    public class ScheduleHandler : ToggleEcoChainHandler
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        public ScheduleHandler(INetworkService networkService, IBleServiceWrapper bleServiceWrapper, ILogger logger) : base(networkService, logger)
        {
            _bleServiceWrapper = bleServiceWrapper;
        }

        public override async Task<ChargerToggleEcoModeState> HandleRequest(NetworkWallboxDto netWb, EvseRechargeModality deviceRechargeModality)
        {
            try
            {
                if (deviceRechargeModality == EvseRechargeModality.Scheduling && netWb.Network.NetworkAttributeDto.EcoModeType != EcoModeType.SmartTariff)
                {
                    _logger.LogDebug("entering into ScheduleHandler chain");

                    // The timeout is chosen by network type. `using` disposes the source when this
                    // branch ends, so it also spans the backend update.
                    using var cancellationTokenSource = BleServiceWrapper.GetCancellationTokenSource(netWb.Network.NetworkAttributeDto.NetworkType);
                    var result = await _bleServiceWrapper.WriteExternallyManagedMode(ExternallyManagedMode.ScheduledCharging, cancellationTokenSource);
                    // A write the device did not confirm never reaches the backend.
                    if (result.State != ChargerServiceState.WriteExternallyManagedModeDone)
                    {
                        _logger.LogError("An error has occured {@Handler}: {@Error}", nameof(ScheduleHandler), result.ErrorMessage);
                        return ChargerToggleEcoModeState.ChargerWriteExternalManageModeError;
                    }

                    // If this call throws, the device already holds the new mode, but the caller
                    // gets GenericError.
                    await UpdateEvseRechargeModality(netWb.Wallbox, deviceRechargeModality, netWb.Network.Uid);

                    return ChargerToggleEcoModeState.Success;
                }
                // A null Successor throws here; the exception is caught below and returned as
                // GenericError.
                return await Successor.HandleRequest(netWb, deviceRechargeModality);
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception} has occured {@Handler}", ex, nameof(ScheduleHandler));
                return ChargerToggleEcoModeState.GenericError;
            }
        }
    }
}
