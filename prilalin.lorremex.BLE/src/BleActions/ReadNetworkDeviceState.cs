/*
 * Reads the network device state reply from chunked indications and publishes the decoded
 * NetworkDeviceStateDto as NetworkDeviceStateReadCompleted. Unlike the EVSE state reads, there is
 * no separate incomplete-payload branch: every non-success status takes the single error path.
 * Error messages carry the device text, except for OCPP_NOT_SUPPORTED, which is replaced by the
 * enum name.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.BLE.BleActions
{
    public class ReadNetworkDeviceState : BaseAction
    {
        public ReadNetworkDeviceState(IDevice device, ISendMessages sender,
                                      IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
        {
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var configurationChunk = args.Characteristic.Value;
                Decoder.Enqueue(configurationChunk);

                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading Network Device state");
                    return;
                }

                var response = Decoder.GetNetworkDeviceStateReply();

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    string? message = response.ResponseStatus.ErrorMessage;

                    // With this status the user receives "OCPP_NOT_SUPPORTED" rather than the
                    // device's ErrorMessage.
                    if (response.ResponseStatus.Status == StatusCode.OCPP_NOT_SUPPORTED)
                    {
                        message = StatusCode.OCPP_NOT_SUPPORTED.ToString();
                    }

                    // The whole ResponseStatus object is logged, not just its message, while only
                    // the text is sent to the user.
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetNetworkDeviceStateReply), response.ResponseStatus);
                    await StopServiceAsync();
                    SendErrorMessage(message!);
                    return;
                }

                _logger.LogDebug("Read Network Device state complete");
                await StopServiceAsync();
                // The DTO from the reply is passed on as decoded, with no null check.
                SendMessage(BleMessages.NetworkDeviceStateReadCompleted, response.NetworkDeviceStateDto);
            }
            catch (System.Exception ex)
            {
                _logger.LogError("{@Exception}", ex);
                StopEvents();
                SendErrorMessage(ex.Message);
            }
        }
    }
}
