/*
 * Handles the wallbox's reply to a parameter write over BLE and decides which follow-up happens.
 * Reply chunks are queued until complete, then decoded as a set-parameters reply. A failure stops
 * the service and reports the text from GetError. On success the service is stopped, and one of
 * two things happens. For a wallbox coming from standalone mode outside OCPP mode, a further write
 * starts through IBleService. Otherwise a success message is sent, chosen from the message and
 * settings given to the constructor.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using vellevo;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

internal class WriteParameters : BaseAction
{
    private readonly IBleService _bleService;
    private readonly NetworkWallboxDto _networkWallboxDto;
    /// <summary>
    /// Message sent on success. The default HoldOnSavingOperationSucceed is never sent as is; it is
    /// replaced by one of the two saving messages chosen below.
    /// </summary>
    private readonly BleMessages _message;
    private ParametersSettings? _settings;

    public WriteParameters(IDevice device, ISendMessages sender,IBleService bleService, NetworkWallboxDto networkWallboxDto, IMainThread mainThread, ILogger logger, BleMessages message = BleMessages.HoldOnSavingOperationSucceed, ParametersSettings? settings = null) : base(device, sender, mainThread, logger)
    {
        _bleService = bleService;
        _networkWallboxDto = networkWallboxDto;
        _message = message;
        _settings = settings;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            _logger.LogDebug("receiving WriteParameters via ble");
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing parameters");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                var error = GetError(responseMessage);
                SendErrorMessage(error);
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteParameters), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            _logger.LogDebug("receive WriteParameters via ble done");
            await StopServiceAsync();

            // This branch sends no message itself. It returns after awaiting InnerWriteAreraAsync
            // with the same dto, so the message selection below is skipped.
            if (_networkWallboxDto.ComingFromStandalone && !_networkWallboxDto.Wallbox.WallboxAttribute.IsOcppMode)
            {
                await _bleService.InnerWriteAreraAsync(_networkWallboxDto);
                return;
            }

            if (_message == BleMessages.HoldOnSavingOperationSucceed)
            {
                // Only whether _settings is null matters here. With the constructor defaults (no
                // message, no settings) the result is SavingParametersSucceededWithoutChange; with
                // settings given it is SavingParametersWithRfidSucceeded.
                if (_settings == null)
                {
                    SendMessage(BleMessages.SavingParametersSucceededWithoutChange);
                    return;
                }

                SendMessage(BleMessages.SavingParametersWithRfidSucceeded);
                return;
            }

            SendMessage(_message);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
