/*
 * Handles the BLE reply to writing the TbToken parameter. Chunks are queued until the decoder has
 * a complete set-parameters reply. A failed status stops the service and sends the text from
 * GetError. Success stops the service and sends UpdateTbTokenSucceeded.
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

public class WriteTbToken : BaseAction
{
    public WriteTbToken(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            // A reply may arrive in several notifications. Returning here waits for the next one,
            // which is queued and tested again.
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing tb token parameter");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                // The error text is built by GetError from the whole reply, while only the reply's
                // ErrorMessage is written to the log.
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteTbToken), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            SendMessage(BleMessages.UpdateTbTokenSucceeded);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
