/*
 * Handles the device's reply to a resume-charging request. Indication chunks are queued until the
 * decoder reports a complete message, and then the reply status decides the outcome. On success
 * the action is stopped and Played is sent. On failure the action is stopped and the status code
 * is mapped to an error message.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using vellevo.Protocol;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

public class Play : BaseAction
{
    public Play(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender,
        mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender,
        CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            Decoder.Enqueue(received);
            // An incomplete message returns here and waits for further indications.
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue stopping");
                return;
            }

            var statusResponse = Decoder.ResumeChargingSessionReply();
            if (!statusResponse.Status.Succeeded())
            {
                // CommandFailedWithoutReinit gets its own message key together with a description.
                // The two charging state-machine codes send their status names, and any other
                // failure sends TransferFailure.
                await StopServiceAsync();
                if (statusResponse.Status == StatusCode.CommandFailedWithoutReinit)
                    SendErrorMessage(BleMessages.ResumeFailedWithoutReInit,
                        BleDescriptions.ResumeFailedWithoutReInit.ToString());
                else if (statusResponse.Status == StatusCode.ChargingFSMNotInRightState)
                    SendErrorMessage(StatusCode.ChargingFSMNotInRightState.ToString());
                else if (statusResponse.Status == StatusCode.ChargingFSMResumeTimeout)
                    SendErrorMessage(StatusCode.ChargingFSMResumeTimeout.ToString());
                else
                    SendErrorMessage(BleDescriptions.TransferFailure.ToString());
                // The decoder's error message is logged, not sent, on every failure branch.
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.ResumeChargingSessionReply),
                    statusResponse.ErrorMessage);
                return;
            }

            _logger.LogDebug("Play complete");

            // The action is stopped before Played is sent, as in the failure path.
            await StopServiceAsync();
            SendMessage(BleMessages.Played);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
