/*
 * Collects notification chunks in the Decoder until the reply to one weekday's access time slot
 * write is whole. It then reports DayAccessTimeSlotsConfigWrited or a fixed TransferFailure text.
 * StopServiceAsync is awaited before either; an exception calls StopEvents and sends its own
 * message.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Handles the reply to the access time slots written for one weekday.
/// </summary>
internal class WriteDayAccessTimeSlots : BaseAction
{
    public WriteDayAccessTimeSlots(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            // A reply may arrive over several notifications; until IsMessageComplete is true the
            // handler returns and the bytes stay buffered.
            Decoder.Enqueue(received);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing SetDayAccessTimeSlotsReply");
                return;
            }

            var statusResponse = Decoder.SetDayAccessTimeSlotsReply();
            if (!statusResponse.Status.Succeeded())
            {
                await StopServiceAsync();
                // Whatever the failing status, the receiver gets TransferFailure; the device's
                // ErrorMessage goes only to the log.
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.SetDayAccessTimeSlotsReply), statusResponse.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            // Success has no payload.
            SendMessage(BleMessages.DayAccessTimeSlotsConfigWrited);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
