/*
 * Reads the basic firmware version reply in chunks and reports only failure. A complete reply with
 * a non-success status stops the service and sends the CHARACTERISTIC_FW_VERSION_INIT name as the
 * error. A successful reply just stops the service and publishes no message. Exceptions are
 * logged, then StopEvents is called and the exception text is sent.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.BLE.BleActions
{
    class ReadFirmwareBasicVersion : BaseAction
    {
        public ReadFirmwareBasicVersion(IDevice device, ISendMessages sender,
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
                    _logger.LogDebug("Continue reading fw basic version");
                    return;
                }

                var responseSuccessfulChunk = Decoder.GetVersionReply();

                // The device's own ErrorMessage is only logged. The user-facing error is always
                // the fixed description name, whatever status failed.
                if (!responseSuccessfulChunk.ResponseStatus.Status.Succeeded())
                {
                    await StopServiceAsync();
                    SendErrorMessage(BleDescriptions.CHARACTERISTIC_FW_VERSION_INIT.ToString());
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetVersionReply), responseSuccessfulChunk.ResponseStatus.ErrorMessage);
                    return;
                }

                _logger.LogDebug("Fw version reading complete");
                await StopServiceAsync();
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
