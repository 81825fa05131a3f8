/*
 * Handles the charger's reply to a SetMasterModeConfigV2 write. Indications are queued in the base
 * Decoder until a whole reply is present. A failing status stops the service and sends one of two
 * error messages, chosen by status code, with text from GetError. On success the service is
 * stopped and IBleService.WriteParametersAsync is called with the same DTO, so the parameter write
 * follows the mode change.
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
    internal class SetMModeConfig : BaseAction
    {
        /// <summary>
        /// Only this exact status is reported as canceled; any other failing status is reported as
        /// failed.
        /// </summary>
        private const int QueueRequestErrorStatus = 4120;

        private readonly IBleService _bleService;
        private readonly NetworkWallboxDto _netwb;

        public SetMModeConfig(IDevice device, ISendMessages sender, IBleService bleService, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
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
                    _logger.LogDebug("Continue writing MModeConfig");
                    return;
                }

                //get chunk
                var statusResponse = Decoder.SetMasterModeConfigV2Reply();
                if (!statusResponse.Status.Succeeded())
                {
                    await StopServiceAsync();
                    var errorMessage = GetError(statusResponse, null);
                    // For example, a Status with int value 4120 sends SetOperatingModeWasCanceled,
                    // and 4119 or any other failing value sends SetOperatingModeFailed.
                    var mode = (int)statusResponse.Status == QueueRequestErrorStatus ? BleMessages.SetOperatingModeWasCanceled : BleMessages.SetOperatingModeFailed;
                    SendErrorMessage(mode, errorMessage);
                    _logger.LogError("{@Method} {@Message}", "SetMasterModeConfigV2Reply", statusResponse.ErrorMessage);
                    return;
                }

                // The stop is awaited first, so the parameter write begins only after this
                // action's service has stopped.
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
