/*
 * Reads the EVSE state reply, which arrives in chunks through the configuration indication
 * characteristic, and publishes it. Each notification feeds the decoder until a whole message is
 * present. The decoded reply then goes one of three ways: an incomplete-payload status requests a
 * server restart for this serial number, any other failure sends an error text, and success sends
 * an EvseStateDto. Every path that reaches a decoded reply awaits StopServiceAsync before it sends
 * anything. The exception path calls StopEvents instead.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace prilalin.lorremex.BLE.BleActions
{
    class ReadEVSEState : BaseAction
    {
        /// <summary>
        /// Used only as the payload of the restart request when the device reports an incomplete
        /// payload.
        /// </summary>
        readonly string _serialNumber;

        public ReadEVSEState(IDevice device, ISendMessages sender, string serialNumber,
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

                // A partial message returns early, and the next notification's chunk is enqueued
                // after the ones already given to the decoder.
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading EVSE state");
                    return;
                }

                var response = Decoder.GetEVSEStateReply();

                // This is tested before the generic Succeeded check, so this status gets the
                // restart handling rather than the error path.
                if (response.ResponseStatus.Status == StatusCode.FAIL_PAYLOAD_DATA_IS_INCOMPLETE)
                {
                    await StopServiceAsync();
                    SendMessage(BleMessages.RestartServerOnIncompleteRequest, _serialNumber);
                    return;
                }

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    string? message = response.ResponseStatus.ErrorMessage;

                    // For this status the device text is replaced by the enum name, so receivers
                    // get the literal string "OCPP_NOT_SUPPORTED".
                    if (response.ResponseStatus.Status == StatusCode.OCPP_NOT_SUPPORTED)
                    {
                        message = StatusCode.OCPP_NOT_SUPPORTED.ToString();
                    }

                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetEVSEStateReply), response.ResponseStatus);
                    await StopServiceAsync();
                    SendErrorMessage(message!);
                    return;
                }

                _logger.LogDebug("Read EVSE status complete");
                await StopServiceAsync();
                // State is nullable here. If the reply carries no state, .Value throws
                // InvalidOperationException, and the catch block sends that exception's message as
                // the error.
                SendMessage(BleMessages.EvseStateReadCompleted, new EvseStateDto(response.State!.Value));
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
