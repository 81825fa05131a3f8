/*
 * Waits for the wallbox's reply to a server-link parameter write over BLE. Notification chunks are
 * queued until the decoder reports a complete set-parameters reply. A failed status stops the
 * service, sends the text built by GetError and logs the decoder's message under this class name.
 * Success stops the service and sends UpdateServerLinkSucceeded, with no payload attached.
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

public class WriteServerLink : BaseAction
{
    public WriteServerLink(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        // The handler is async void, so no caller can await it; this catch is where its exceptions
        // end. It calls StopEvents rather than awaiting StopServiceAsync.
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing server link parameter");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteServerLink), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            SendMessage(BleMessages.UpdateServerLinkSucceeded);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
