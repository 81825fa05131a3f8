/*
 * Handles the reply to a self-consumption mode configuration write and then hands off to the
 * parameter write. Each indication's bytes go into the base Decoder, and the reply is read only
 * when a message is complete. A failing status stops the service and sends a canceled or failed
 * error with text from GetError. A success status stops the service and then awaits
 * WriteParametersAsync with the same wallbox DTO.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.repositories.Extensions;

namespace prilalin.lorremex.BLE.BleActions.ConfigurationActions
{
    public class SetSCModeConfig : BaseAction
    {
        private const int QueueRequestErrorStatus = 4120;

        private readonly IBleService _bleService;
        private readonly NetworkWallboxDto _networkWallbox;

        /// <summary>
        /// The argument order differs from the other Set actions: mainThread comes before
        /// bleService, so positional callers must match this order.
        /// </summary>
        public SetSCModeConfig(IDevice device, ISendMessages sender, IMainThread mainThread, IBleService bleService, NetworkWallboxDto networkWallbox, ILogger logger) 
            : base(device,sender, mainThread, logger)
        {
            _bleService = bleService;
            _networkWallbox = networkWallbox;
        }

        protected override  async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                Decoder.Enqueue(value);
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue writing SCModeConfig");
                    return;
                }

                //get chunk
                var statusResponse = Decoder.SetSelfConsumptionModeConfigReply();
                if (!statusResponse.Status.Succeeded())
                {
                    await StopServiceAsync();
                    var errorMessage = GetError(statusResponse, null);
                    // Status 4120 selects the canceled message, and every other failing code
                    // selects the failed one.
                    var mode = (int)statusResponse.Status == QueueRequestErrorStatus ? BleMessages.SetOperatingModeWasCanceled : BleMessages.SetOperatingModeFailed;
                    SendErrorMessage(mode, errorMessage);
                    _logger.LogError("{@Method} {@Message}", "SetSelfConsumptionModeConfigReply", statusResponse.ErrorMessage);
                    return;
                }

                // On success the same DTO is passed to WriteParametersAsync with no settings, and
                // that call starts only after the service stop has completed.
                await StopServiceAsync();
                await _bleService.WriteParametersAsync(_networkWallbox);
            }
            catch (Exception ex)
            {
                _logger.LogError("{@Exception}", ex);
                StopEvents();
                SendErrorMessage(ex.Message);
            }
        }
    }
}
