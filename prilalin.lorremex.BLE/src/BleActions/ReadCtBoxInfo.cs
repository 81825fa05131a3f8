/*
 * Reads current measurements from the device and publishes them. Indication chunks are queued
 * until the decoder reports a complete message, which is then parsed as a supply-grid current
 * reply. A failed status stops the action and reports a transfer failure. A successful reply is
 * copied into a CtInfoBoxDto and sent with the CtBoxInfo message.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using vellevo.Protocol;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

public class ReadCtBoxInfo : BaseAction
{
    public ReadCtBoxInfo(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device,
        sender, mainThread, logger)
    {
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
                _logger.LogDebug("Continue reading CtBoxInfo");
                return;
            }

            var chunk = Decoder.GetSupplyGridCurrentReply();
            if (!chunk.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetSupplyGridCurrentReply),
                    chunk.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("CtBoxInfo reading complete");

            // Copies the three charging-current phases and the three supply-grid current phases,
            // L1 to L3, field for field.
            var ctInfoBoxDto = new CtInfoBoxDto(){ChargingCurrentInstantL1 = chunk.ChargingCurrentInstantL1, ChargingCurrentInstantL2 = chunk.ChargingCurrentInstantL2, ChargingCurrentInstantL3 = chunk.ChargingCurrentInstantL3, SupplyGridInstantCurrentL1 = chunk.SupplyGridInstantCurrentL1, SupplyGridInstantCurrentL2 = chunk.SupplyGridInstantCurrentL2, SupplyGridInstantCurrentL3 = chunk.SupplyGridInstantCurrentL3};
            await StopServiceAsync();
            SendMessage(BleMessages.CtBoxInfo, ctInfoBoxDto);
        }
        catch (Exception ex)
        {
            // The success and failure paths stop the action through StopServiceAsync, but this
            // block only stops events. It also sends the error before logging the exception.
            StopEvents();
            SendErrorMessage(ex.Message);
            _logger.LogError("{@Exception}", ex);
        }
    }
}
