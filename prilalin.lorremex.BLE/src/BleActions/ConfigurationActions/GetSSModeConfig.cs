/*
 * Reads the reply to a standalone static mode configuration request and stores its SCCLimit in the
 * caller's wallbox DTO. Indications are queued in the base Decoder until it holds a full message.
 * On a success status the service is stopped and GetOperatingModeConfigSucceeded is sent with the
 * DTO, which is the same message GetSModeConfig sends.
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
    public class GetSSModeConfig : BaseAction
    {
        private readonly NetworkWallboxDto _netwb;

        public GetSSModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
            : base(device,sender, mainThread, logger)
        {
            _netwb = netwb;
        }

        protected override  async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                Decoder.Enqueue(value);
                // The reply is still partial, so its bytes stay queued and the next indication
                // continues it.
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading SSModeConfig");
                    return;
                }

                var chunk = Decoder.GetStandaloneStaticModeConfigReply();
                // On a failure status the service is stopped before the error is sent, and the
                // decoder's own ErrorMessage is only logged.
                if (!chunk.ResponseStatus.Status.Succeeded())
                {
                    await StopServiceAsync();
                    SendErrorMessage(BleDescriptions.ServiceMatch.ToString());
                    _logger.LogError("{@Method} {@Message}", "GetStandaloneStaticModeConfigReply", chunk.ResponseStatus.ErrorMessage);
                    return;
                }

                _logger.LogDebug("SSModeConfig reading complete");
                _netwb.Wallbox.WallboxAttribute.SCCLimit = chunk.SCCLimit;
                
                await StopServiceAsync();
                SendMessage(BleMessages.GetOperatingModeConfigSucceeded, _netwb);
            }
            catch (Exception ex)
            {
                // The exception path calls StopEvents instead of awaiting StopServiceAsync, and
                // the exception text becomes the error message.
                _logger.LogError("{@Exception}", ex);
                StopEvents();
                SendErrorMessage(ex.Message);
            }
        }
    }
}
