/*
 * Buffers notification chunks in the Decoder until the temporary-unlock reply is complete, then
 * sends UnlockDone or UnlockError. StopServiceAsync is awaited before either message. An exception
 * calls StopEvents instead and sends the exception text through the plain SendErrorMessage
 * overload, not under UnlockError.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Handles the reply to a temporary unlock for a user. A refusal is sent as UnlockError: a user the
/// charger does not accept as BleErrorWrongUserID, any other status with the device error text.
/// </summary>
public class UnlockWithUser : BaseAction
{
    public UnlockWithUser(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            // Each partial notification returns early; the bytes stay buffered in the Decoder
            // until a full reply is in.
            Decoder.Enqueue(received);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue unlocking");
                return;
            }

            var statusResponse = Decoder.TemporaryUnlockWithUserIdReply();
            if (!statusResponse.Status.Succeeded())
            {
                await StopServiceAsync();
                var error = statusResponse.Status == StatusCode.ErrorWrongUserID
                    ? BleDescriptions.BleErrorWrongUserID.ToString()
                    : statusResponse.ErrorMessage;
                // The error goes out under the UnlockError message, not through the one-argument
                // overload that the catch below uses.
                SendErrorMessage(BleMessages.UnlockError, error);
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.TemporaryUnlockWithUserIdReply), statusResponse.ErrorMessage);
                return;
            }

            _logger.LogDebug("Unlock complete");
            await StopServiceAsync();
            // Success carries no payload; UnlockDone alone tells the receiver the unlock went
            // through.
            SendMessage(BleMessages.UnlockDone);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
