/*
 * Reads the verbose EVSE state reply from chunked indications and publishes the state together
 * with the charge suspension reason and the system error. The flow matches the plain state read:
 * chunks are enqueued until IsMessageComplete is true, and then the reply is decoded once. An
 * incomplete payload stops the service and asks for a server restart with the serial number. Other
 * failures send an error text, and success sends an EvseStateVerboseDto. StopServiceAsync is
 * awaited before each outgoing message.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.repositories.Extensions;

namespace prilalin.lorremex.BLE.BleActions
{
    class ReadEVSEStateVerbose : BaseAction
    {
        /// <summary>
        /// Passed only with RestartServerOnIncompleteRequest.
        /// </summary>
        readonly string _serialNumber;

        public ReadEVSEStateVerbose(IDevice device, ISendMessages sender, string serialNumber,
                                    IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
        {
            _serialNumber = serialNumber;
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var configurationChunk = args.Characteristic.Value;
                Decoder.Enqueue(configurationChunk);

                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading EVSE verbose state");
                    return;
                }

                var response = Decoder.GetEVSEVerboseStateReply();

                // This must come before the Succeeded test, otherwise this status would be
                // reported as an ordinary error.
                if (response.ResponseStatus.Status == StatusCode.FAIL_PAYLOAD_DATA_IS_INCOMPLETE)
                {
                    await StopServiceAsync();
                    SendMessage(BleMessages.RestartServerOnIncompleteRequest, _serialNumber);
                    return;
                }

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    string? message = response.ResponseStatus.ErrorMessage;

                    // For example, a reply with status OCPP_NOT_SUPPORTED sends
                    // "OCPP_NOT_SUPPORTED" instead of whatever ErrorMessage held.
                    if (response.ResponseStatus.Status == StatusCode.OCPP_NOT_SUPPORTED)
                    {
                        message = StatusCode.OCPP_NOT_SUPPORTED.ToString();
                    }

                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetEVSEVerboseStateReply), response.ResponseStatus);
                    await StopServiceAsync();
                    SendErrorMessage(message!);
                    return;
                }

                _logger.LogDebug("Read EVSE verbose status complete");
                await StopServiceAsync();
                // The three reply fields are handed to the DTO as they are, with no null-forgiving
                // unwrap, unlike the plain state read.
                SendMessage(BleMessages.EvseStateVerboseReadCompleted, new EvseStateVerboseDto(response.State, response.ChargeSuspReason, response.SystemError));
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
