/*
 * Runs the second step of the OTA chain. It reads the PDU size from the device's indication and
 * hands it, with the update DTO, to the BLE service to start the YModem transfer. A decode error
 * instead stops the action and reports a transfer failure.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using vellevo.Protocol;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

internal class OtaRetrieveMtu : BaseOtaAction
{
    private readonly IBleService _bleService;
    private readonly UpdateOtaDto _dto;

    public OtaRetrieveMtu(IDevice device, ISendMessages sender, IBleService bleService, UpdateOtaDto dto,
        IMainThread mainThread, ILogger logger)
        : base(device, sender, mainThread, logger)
    {
        _bleService = bleService;
        _dto = dto;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender,
        CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            Decoder.Enqueue(received);
            // The value read here is what the transfer step receives as its mtu argument. Only a
            // non-empty error text marks a failure.
            var mtu = Decoder.ReadOTAPDU(out var errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.ReadOTAPDU),
                    BleDescriptions.TransferFailure);
                return;
            }

            // This action is stopped before the transfer step is started, just as the failure
            // branch stops it before reporting.
            await StopServiceAsync();
            await _bleService.OtaYModemAsync(_dto, mtu);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
