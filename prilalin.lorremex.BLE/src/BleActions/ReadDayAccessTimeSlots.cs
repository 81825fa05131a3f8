/*
 * Reads the access time slots configured for one weekday. Indication chunks are queued until a
 * complete message arrives, which is parsed as a day-access-time-slots reply. A failed status
 * stops the action with a transfer failure. On success the action is stopped and
 * AccessTimeSlotsRead is sent with the slots.
 */
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using vellevo.Protocol;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

internal class ReadDayAccessTimeSlots : BaseAction
{
    /// <summary>
    /// The caller supplies this weekday; it is never read from the device's reply.
    /// </summary>
    private readonly DayOfWeek _day;

    public ReadDayAccessTimeSlots(IDevice device, ISendMessages sender, DayOfWeek day,
        IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
        _day = day;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender,
        CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            Decoder.Enqueue(received);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing GetDayAccessTimeSlotsReply");
                return;
            }

            var accessTimeSlots = Decoder.GetDayAccessTimeSlotsReply();
            // The decoder's error message only goes to the log; the sender receives the generic
            // TransferFailure text.
            if (!accessTimeSlots.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetDayAccessTimeSlotsReply),
                    accessTimeSlots.ResponseStatus.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            // Pairs the requested day with the decoded slot list, so a receiver of
            // AccessTimeSlotsRead can tell which day the slots belong to.
            SendMessage(BleMessages.AccessTimeSlotsRead, new DayAccessTimeSlotsConfigByDayDto()
            {
                Day = _day,
                AccessTimesSlotsConfig = accessTimeSlots.DayAccessTimeSlotsConfigDtos
            });
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
