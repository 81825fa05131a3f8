/*
 * Reads the local master static mode configuration from a wallbox over BLE and copies its
 * available-power value into the shared NetworkWallboxDto. The indication handler queues each
 * notification into Decoder and decodes only once a whole reply is present. A failed status stops
 * the service and reports a fixed unexpected-behaviour description. A success writes the value,
 * stops the service and sends SynchroniseSucceeded with the same dto instance.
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

internal class GetLMSModeConfig : BaseAction
{
    /// <summary>
    /// Dto supplied by the caller; the handler writes into this object and sends the same object
    /// back with the success message.
    /// </summary>
    private readonly NetworkWallboxDto _netwb;

    public GetLMSModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
        _netwb = netwb;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            // A reply can span several notifications. Until IsMessageComplete is true, the handler
            // returns and waits for the next chunk to be queued and tested again.
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading LMSModeConfig");
                return;
            }
            var dto = Decoder.GetLocalMasterStaticModeConfigReply();
            if (!dto.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.CharacteristicUpdatedEventUnexpectedBehaviour.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetLocalMasterStaticModeConfigReply), dto.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("LMSModeConfig reading complete");
                    

            _netwb.Wallbox.WallboxAttribute.LocalMasterStaticAvailablePower = dto.LocalMasterStaticAvailablePower;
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
