/*
 * Reads one operating-mode configuration reply from a charger and copies its SlaveID and first
 * supply phase into the caller's wallbox DTO. The bytes from each indication are queued in the
 * base class's Decoder, and the reply is parsed only once IsMessageComplete reports a full
 * message. On a success status the service is stopped and GetOperatingModeConfigSucceeded is sent
 * with the updated DTO. A failure status or any exception ends the action with an error message
 * instead.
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
    public class GetSModeConfig : BaseAction
    {
        /// <summary>
        /// Holds the values from a successful reply and is sent as the payload of the success
        /// message.
        /// </summary>
        private readonly NetworkWallboxDto _netwb;

        public GetSModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) 
            : base(device,sender, mainThread, logger)
        {
            _netwb = netwb;
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                Decoder.Enqueue(value);
                // A reply can span several indications; returning here keeps the partial bytes
                // queued so the next callback can continue the message.
                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading SModeConfig");
                    return;
                }

                //get chunk
                var chunk = Decoder.GetSlaveModeConfigReply();
                if (!chunk.ResponseStatus.Status.Succeeded())
                {
                    await StopServiceAsync();
                    SendErrorMessage(BleDescriptions.ServiceMatch.ToString());
                    _logger.LogError("{@Method} {@Message}", "GetSlaveModeConfigReply", chunk.ResponseStatus.ErrorMessage);
                    return;
                }

                _logger.LogDebug("SModeConfig reading complete");
                _netwb.Wallbox.WallboxAttribute.SlaveId = chunk.SlaveID;

                // The phase is matched to AcPhaseLineId through its text form; if the text names
                // no member and is not numeric, L1 is used.
                var acPhaseConnected = Enum.TryParse(chunk.SupplyGridPhaseConnectedToEVSEL1.ToString(), out AcPhaseLineId phase);
                _netwb.Wallbox.WallboxAttribute.AcPhaseLineId1 = (AcPhaseLineId)(acPhaseConnected ? phase : AcPhaseLineId.L1);
                
                await StopServiceAsync();
                SendMessage(BleMessages.GetOperatingModeConfigSucceeded, _netwb);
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
