/*
 * Handles the BLE reply to writing the three-phase auto-switch parameter. Notification chunks are
 * queued until the decoder reports a full set-parameters reply. A failed status stops the service
 * and reports GetError's text. Success stops the service and sends
 * UpdateThreePhaseAutoSwitchSucceeded.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using vellevo;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

public class WriteThreePhaseAutoSwitchOn : BaseAction
{
    public WriteThreePhaseAutoSwitchOn(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing three phase auto switch on parameter");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            // Any status that Succeeded rejects takes this branch. The user sees GetError's text
            // and the log records the decoder's message under this class name.
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteThreePhaseAutoSwitchOn), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            SendMessage(BleMessages.UpdateThreePhaseAutoSwitchSucceeded);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
