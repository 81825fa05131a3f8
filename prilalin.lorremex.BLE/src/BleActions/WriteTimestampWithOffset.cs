/*
 * Handles the BLE reply to setting the wallbox timestamp with an offset. Each chunk is logged as
 * hex and queued until the reply is complete. A NotAllowedState status stops the service and
 * requests a timestamp write with key exchange, carrying the serial number given at construction.
 * Other failures send the decoder's own error message, and success sends
 * SynchroniseTimestampSucceeded.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using vellevo;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

internal class WriteTimestampWithOffset : BaseAction
{
    /// <summary>
    /// Serial number passed along only with the key-exchange request message.
    /// </summary>
    private readonly string _serialNumber;

    public WriteTimestampWithOffset(IDevice device, ISendMessages sender, string serialNumber, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
        _serialNumber = serialNumber;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            // Bytes are logged as two-digit hex joined by commas, so 0x0A and 0xFF give "0A,FF".
            // Aggregate has no seed, so an empty notification throws here and is handled by the
            // catch.
            _logger.LogDebug("{@Title} {@Bytes}", nameof(WriteTimestampWithOffset), responseData.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading WriteTimestampWithOffset");
                return;
            }
        
            var responseMessage = Decoder.SetTimestampWithOffsetReply();
            
            // This is tested before Succeeded, so this status always takes the key-exchange path,
            // whatever Succeeded would return for it.
            if (responseMessage.Status == StatusCode.NotAllowedState)
            {
                await StopServiceAsync();
                SendMessage(BleMessages.RequestTimestampWithKeyExchangeBecauseItFailed, _serialNumber);
                return;
            }

            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                // Unlike the parameter-write actions, the text sent here is the reply's
                // ErrorMessage itself, not one built by GetError.
                SendErrorMessage(responseMessage.ErrorMessage);
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.SetTimestampWithOffsetReply), responseMessage.ErrorMessage);
                return;
            }
        
            _logger.LogDebug("WriteTimestampWithOffset complete");
            await StopServiceAsync();
            SendMessage(BleMessages.SynchroniseTimestampSucceeded);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
