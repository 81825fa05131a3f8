/*
 * Handles the BLE reply to writing the supply-grid current extended-range sensor parameter. Chunks
 * are queued until complete, then decoded as a set-parameters reply. Failure stops the service and
 * reports GetError's text. Success stops the service and sends
 * UpdateSupplyGridCurrentExtendedRangeSensorSucceeded.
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

public class WriteSupplyGridCurrentExtendedRangeSensorOn : BaseAction
{
    public WriteSupplyGridCurrentExtendedRangeSensorOn(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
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
                _logger.LogDebug("Continue writing supply grid current extended range sensor on parameter");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            if (!responseMessage.Status.Succeeded())
            {
                // In both branches the service is stopped before anything is sent, so each outcome
                // is reported only after the service has been stopped.
                await StopServiceAsync();
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                // The class name is logged as the parameter, so failures from the write actions
                // sharing this pattern can be told apart in the log.
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteSupplyGridCurrentExtendedRangeSensorOn), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            SendMessage(BleMessages.UpdateSupplyGridCurrentExtendedRangeSensorSucceeded);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
