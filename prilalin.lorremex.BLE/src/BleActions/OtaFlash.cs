/*
 * Handles the device's reply to the request to enter OTA mode and decides whether the firmware
 * update goes on. Each indication is queued into the decoder and read as an enter-OTA response. A
 * decode error ends the action with a transfer failure. A device already running OTA ends it with
 * an already-in-progress message. Any other state stops this action and asks the BLE service to
 * start the MTU step with the same update DTO.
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

internal class OtaFlash : BaseOtaAction
{
    private readonly IBleService _bleService;
    /// <summary>
    /// Update request that is passed on unchanged to the MTU retrieval step.
    /// </summary>
    private readonly UpdateOtaDto _dto;

    public OtaFlash(IDevice device, ISendMessages sender, IBleService bleService, UpdateOtaDto dto,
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

            var enterOTAResponse = Decoder.ReadEnterOTA(out var errorMessage);
            // Failure is decided by the error text, not by the returned response.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.ReadEnterOTA),
                    BleDescriptions.TransferFailure);
                return;
            }

            if (enterOTAResponse.State == EnterOTAResponse.EnterOTAState.Running)
            {
                await StopServiceAsync();
                SendMessage(BleMessages.OTAAlreadyInProgress);
            }
            else
            {
                await StopServiceAsync();
                await _bleService.OtaRetrieveMtuAsync(_dto);
            }
        }
        catch (Exception ex)
        {
            // Because the handler is async void, this block is where its exceptions are handled:
            // events are stopped and the exception text is sent as the error.
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
