/*
 * Waits, chunk by chunk, until the Decoder holds a complete suspend-session reply, then turns it
 * into WriteStopDone or an error. Failure and success both await StopServiceAsync before sending.
 * An exception skips that call, runs StopEvents and sends the exception text.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Suspends the ongoing charging session; any failure is reported as a transfer failure, as Play
/// does for the codes it has no text for.
/// </summary>
public class Stop : BaseAction
{
    public Stop(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            // A partial reply returns early; the Decoder keeps the bytes across notifications
            // until IsMessageComplete holds.
            Decoder.Enqueue(received);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue stopping");
                return;
            }

            var statusResponse = Decoder.SuspendChargingSessionReply();
            if (!statusResponse.Status.Succeeded())
            {
                await StopServiceAsync();
                // The text sent is the same whatever the failing status; the device's message
                // reaches only the log.
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.SuspendChargingSessionReply), statusResponse.ErrorMessage);
                return;
            }

            _logger.LogDebug("Stop complete");
            await StopServiceAsync();
            // No payload: receiving WriteStopDone is itself the confirmation.
            SendMessage(BleMessages.WriteStopDone);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
