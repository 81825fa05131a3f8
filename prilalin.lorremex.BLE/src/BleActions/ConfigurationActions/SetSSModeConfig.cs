/*
 * Handles the reply to a standalone static mode configuration write. Indications are queued in the
 * base Decoder until a full reply is present. A failing status stops the service and sends either
 * the SSM-specific canceled message for status 4120 or SetOperatingModeFailed. On success the
 * DTO's ComingFromStandalone flag is cleared before WriteParametersAsync is awaited.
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
    internal class SetSSModeConfig : BaseAction
    {
        /// <summary>
        /// Only this status value maps to the SSM canceled message.
        /// </summary>
        private const int QueueRequestErrorStatus = 4120;

        private readonly IBleService _bleService;
        private readonly NetworkWallboxDto _netwb;

        public SetSSModeConfig(IDevice device, ISendMessages sender, IBleService bleService, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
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
                    _logger.LogDebug("Continue writing SSModeConfig");
                    return;
                }

                var statusResponse = Decoder.SetStandaloneStaticModeConfigReply();
                if (!statusResponse.Status.Succeeded())
                {
                    await StopServiceAsync();
                    var errorMessage = GetError(statusResponse, null);
                    // This is the only Set action shown that uses
                    // SetOperatingModeWasCanceledForSSM; the others send
                    // SetOperatingModeWasCanceled for the same status.
                    var mode = (int)statusResponse.Status == QueueRequestErrorStatus ? BleMessages.SetOperatingModeWasCanceledForSSM : BleMessages.SetOperatingModeFailed;
                    SendErrorMessage(mode, errorMessage);
                    _logger.LogError("{@Method} {@Message}", "SetStandaloneStaticModeConfigReply", statusResponse.ErrorMessage);
                    return;
                }

                await StopServiceAsync();
                // The flag is cleared before the write, so a DTO that SetSDModeConfig set to true
                // is reset when this mode is applied.
                _netwb.ComingFromStandalone = false;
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
