/*
 * Reads the self-consumption mode configuration from the wallbox over BLE and stores its
 * three-phase supply flag and photovoltaic peak power in the shared NetworkWallboxDto. Each
 * indication chunk is queued, and nothing is decoded until the decoder reports a complete reply. A
 * failed status stops the service, sends a fixed unexpected-behaviour description and logs the
 * decoder's own message. Success fills the dto, stops the service and sends SynchroniseSucceeded
 * with it.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions.ConfigurationActions;

internal class GetSCModeConfig : BaseAction
{
    private readonly NetworkWallboxDto _netwb;

    public GetSCModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
        _netwb = netwb;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading SCModeConfig");
                return;
            }

            var dto = Decoder.GetSelfConsumptionModeConfigReply();
            if (!dto.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.CharacteristicUpdatedEventUnexpectedBehaviour.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetSelfConsumptionModeConfigReply), dto.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("SCModeConfig reading complete");


            // SupplyGrid3F goes to the wallbox attributes and the peak power to the network
            // attributes, so the two values land in different parts of the same dto.
            _netwb.Wallbox.WallboxAttribute.SupplyGrid3F = dto.SupplyGrid3F;
            _netwb.Network.NetworkAttributeDto.PhotovoltaicPeakPower = dto.PhotovoltaicPeakPower;
                    
            await StopServiceAsync();
            SendMessage(BleMessages.SynchroniseSucceeded, _netwb);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
