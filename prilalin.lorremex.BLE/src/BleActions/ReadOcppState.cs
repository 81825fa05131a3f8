/*
 * Reads the OCPP state reply from chunked indications, wraps its OCPPState in an OcppStateDto and
 * publishes it as OcppStateReadCompleted. Any non-success status stops the service and sends the
 * device error text unchanged. There is no special case for OCPP_NOT_SUPPORTED or for incomplete
 * payloads. Exceptions are logged, then StopEvents is called and the exception message is sent.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;

namespace prilalin.lorremex.BLE.BleActions
{
    public class ReadOcppState : BaseAction
    {
        public ReadOcppState(IDevice device, ISendMessages sender,
                             IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
        {
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var configurationChunk = args.Characteristic.Value;
                Decoder.Enqueue(configurationChunk);

                // A partial reply returns without stopping anything, so later chunks are still
                // handled here.
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading Ocpp state");
                    return;
                }

                var response = Decoder.GetOCPPStateReply();

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    // Stopping is awaited before the error is sent, which is the same order used
                    // on success.
                    await StopServiceAsync();
                    SendErrorMessage(response.ResponseStatus.ErrorMessage!);
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetOCPPStateReply), response.ResponseStatus.ErrorMessage);
                    return;
                }

                _logger.LogDebug("Read Ocpp status complete");
                await StopServiceAsync();
                SendMessage(BleMessages.OcppStateReadCompleted, new OcppStateDto { OcppState = response.OCPPState });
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
