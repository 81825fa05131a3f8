/*
 * Handles the reply to a standalone dynamic mode configuration write. Indications are queued in
 * the base Decoder until a complete reply is available. On a failing status the service is stopped
 * and a canceled or failed error is sent, with GetError given the DTO. On success the DTO is
 * marked ComingFromStandalone = true before WriteParametersAsync runs with it.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions.ConfigurationActions
{
    internal class SetSDModeConfig : BaseAction
    {
        /// <summary>
        /// Only this status value maps to the canceled message.
        /// </summary>
        private const int QueueRequestErrorStatus = 4120;

        private readonly IBleService _bleService;
        private readonly NetworkWallboxDto _netwb;

        public SetSDModeConfig(IDevice device, ISendMessages sender, IBleService bleService, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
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
                    _logger.LogDebug("Continue writing SDModeConfig");
                    return;
                }

                //get chunk
                var statusResponse = Decoder.SetStandaloneDynamicModeConfigReply();
                if (!statusResponse.Status.Succeeded())
                {
                    await StopServiceAsync();
                    // GetError receives the DTO here, while the other Set actions shown pass null.
                    var errorMessage = GetError(statusResponse, _netwb);
                    var mode = (int)statusResponse.Status == QueueRequestErrorStatus ? BleMessages.SetOperatingModeWasCanceled : BleMessages.SetOperatingModeFailed;
                    SendErrorMessage(mode, errorMessage);
                    _logger.LogError("{@Method} {@Message}", "SetStandaloneDynamicModeConfigReply", statusResponse.ErrorMessage);
                    return;
                }

                await StopServiceAsync();
                // The flag is set before the write, so WriteParametersAsync receives the DTO
                // already marked; SetSSModeConfig sets the same flag to false on its success path.
                _netwb.ComingFromStandalone = true;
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
