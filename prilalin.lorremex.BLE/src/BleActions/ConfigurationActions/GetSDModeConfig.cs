/*
 * Reads the standalone dynamic mode configuration over BLE and copies the photovoltaic,
 * three-phase supply and supply-grid maximum power values into the wallbox attributes of the
 * shared NetworkWallboxDto. Chunks are queued until the decoder has a full reply, which is then
 * decoded. Failure stops the service and reports a fixed description. Success fills the dto, stops
 * the service and sends SynchroniseSucceeded carrying the dto.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions.ConfigurationActions;

public class GetSDModeConfig : BaseAction
{
    private readonly NetworkWallboxDto _netwb;

    public GetSDModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
    {
        _netwb = netwb;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var responseData = args.Characteristic.Value;
            Decoder.Enqueue(responseData);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading SDModeConfig");
                return;
            }

            var dto = Decoder.GetStandaloneDynamicModeConfigReply();
            if (!dto.ResponseStatus.Status.Succeeded())
            {
                // The service is stopped before the error is sent, so receivers learn of the
                // failure only after the exchange has ended. The user-facing text is a fixed
                // description, and the decoder's own error message goes only to the log.
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.CharacteristicUpdatedEventUnexpectedBehaviour.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetStandaloneDynamicModeConfigReply), dto.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("SDModeConfig reading complete");


            _netwb.Wallbox.WallboxAttribute.Photovoltaic = dto.Photovoltaic;
            _netwb.Wallbox.WallboxAttribute.SupplyGrid3F = dto.SupplyGrid3F;
            _netwb.Wallbox.WallboxAttribute.SupplyGridMaxPower = dto.SupplyGridMaxPower;
                    
            await StopServiceAsync();
            SendMessage(BleMessages.SynchroniseSucceeded, _netwb);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
