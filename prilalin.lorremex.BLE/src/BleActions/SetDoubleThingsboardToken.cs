/*
 * Buffers notification chunks in the Decoder until the reply to the two-token write is whole. It
 * then reports success as WriteDoubleThingsboardTokens or a failure through the text GetError
 * gives. StopServiceAsync is awaited before either message; an exception calls StopEvents and
 * sends its message instead.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Handles the charger's reply to the write of both board tokens and reports the outcome.
/// </summary>
public class SetDoubleThingsboardToken : BaseAction
{
    public SetDoubleThingsboardToken(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            // The reply can span several notifications; each partial call returns early and the
            // bytes stay in the Decoder.
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing double thingsboard token");
                return;
            }

            var responseMessage = Decoder.SetDoubleThingsboardTokenReply();
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                // The text sent comes from GetError, while the log records the device's raw
                // ErrorMessage.
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.SetDoubleThingsboardTokenReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            // Success carries no payload; the message itself is the result.
            SendMessage(BleMessages.WriteDoubleThingsboardTokens);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
