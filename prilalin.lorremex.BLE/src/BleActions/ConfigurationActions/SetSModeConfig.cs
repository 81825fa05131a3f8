/*
 * Handles the reply to a SetSlaveModeConfigV2 write. Bytes from each indication are queued in the
 * base Decoder until IsMessageComplete is true. A failing status stops the service and sends
 * SetOperatingModeWasCanceled for status 4120 or SetOperatingModeFailed otherwise, with text from
 * GetError. A success status stops the service and then awaits WriteParametersAsync with the same
 * DTO.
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
    internal class SetSModeConfig : BaseAction
    {
        /// <summary>
        /// Compared against the int value of the reply's Status; no other value counts as canceled.
        /// </summary>
        private const int QueueRequestErrorStatus = 4120;

        private readonly IBleService _bleService;
        private readonly NetworkWallboxDto _netwb;

        public SetSModeConfig(IDevice device, ISendMessages sender, IBleService bleService, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
            : base(device,sender, mainThread, logger)
        {
            _bleService = bleService;
            _netwb = netwb;
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                Decoder.Enqueue(value);
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue writing SModeConfig");
                    return;
                }

                var statusResponse = Decoder.SetSlaveModeConfigV2Reply();
                if (!statusResponse.Status.Succeeded())
                {
                    await StopServiceAsync();
                    var errorMessage = GetError(statusResponse, null);
                    // For example, status 4120 sends the canceled message, and any other
                    // non-success value sends the failed message.
                    var mode = (int)statusResponse.Status == QueueRequestErrorStatus ? BleMessages.SetOperatingModeWasCanceled : BleMessages.SetOperatingModeFailed;
                    SendErrorMessage(mode, errorMessage);
                    _logger.LogError("{@Method} {@Message}", "SetSlaveModeConfigV2Reply", statusResponse.ErrorMessage);
                    return;
                }

                // The service is stopped before the parameter write begins, and the DTO is passed
                // on unchanged.
                await StopServiceAsync();
                await _bleService.WriteParametersAsync(_netwb);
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
