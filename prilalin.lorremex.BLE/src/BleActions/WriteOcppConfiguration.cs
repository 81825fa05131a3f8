/*
 * Accumulates notification chunks in the Decoder until the set-parameters reply for the OCPP
 * settings is whole, then sends OcppConfigurationWritten or an error. StopServiceAsync is awaited
 * before either message; an exception calls StopEvents and sends its text.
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
/// Handles the charger's reply to the OCPP server, station id and mode write. A rejected parameter
/// is reported as OCPP_INVALID_FORMAT, since the link and the id are the values the user typed.
/// </summary>
public class WriteOcppConfiguration : BaseAction
{
    public WriteOcppConfiguration(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            // Partial replies return early, and the bytes stay buffered in the Decoder for the
            // next notification.
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue writing ocpp configuration");
                return;
            }

            var responseMessage = Decoder.SetParametersReply();
            if (!responseMessage.Status.Succeeded())
            {
                await StopServiceAsync();
                // Only InvalidParameter maps to the fixed format text; any other failing status,
                // such as a general failure, goes through GetError.
                var error = responseMessage.Status == StatusCode.InvalidParameter
                    ? BleDescriptions.OCPP_INVALID_FORMAT.ToString()
                    : GetError(responseMessage);
                SendErrorMessage(error);
                // The class name fills the parameter slot, because the shared SetParametersReply
                // does not show which write failed.
                _logger.LogError("{@Parameter} {@Method} {@Message}", nameof(WriteOcppConfiguration), nameof(Decoder.SetParametersReply), responseMessage.ErrorMessage);
                return;
            }

            await StopServiceAsync();
            SendMessage(BleMessages.OcppConfigurationWritten);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
