/*
 * Reads the master mode configuration (V2 reply) over BLE and spreads it across the network and
 * wallbox parts of the shared NetworkWallboxDto: slave count, grid total power, per-phase grid
 * current limits and which supply-grid phase feeds each EVSE line. Notification chunks are queued
 * until the decoder holds a complete reply. On failure the service is stopped and a fixed error
 * description is sent. On success the dto is filled, the service is stopped, and the same dto is
 * returned with SynchroniseSucceeded.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using vellevo;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions.ConfigurationActions;

public class GetMModeConfig : BaseAction
{
    private readonly NetworkWallboxDto _netwb;
    
    public GetMModeConfig(IDevice device, ISendMessages sender, NetworkWallboxDto netwb, IMainThread mainThread, ILogger logger) : base(device, sender,mainThread, logger)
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
                _logger.LogDebug("Continue reading MModeConfig");
                return;
            }

            var dto = Decoder.GetMasterModeConfigV2Reply();
            if (!dto.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.CharacteristicUpdatedEventUnexpectedBehaviour.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetMasterModeConfigV2Reply), dto.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("MModeConfig reading complete");

            // Slave count and total power go to the network attributes, while the current limits
            // and phase mapping go to the wallbox attributes of the same dto.
            _netwb.Network.NetworkAttributeDto.SlaveNumber = dto.ExternalSlavesNum;
            _netwb.Network.NetworkAttributeDto.SupplyMaxPower = dto.GridTotalPower;
            _netwb.Wallbox.WallboxAttribute.GridMaxCurrentL1 = dto.GridMaxCurrentL1;
            _netwb.Wallbox.WallboxAttribute.GridMaxCurrentL2 = dto.GridMaxCurrentL2;
            _netwb.Wallbox.WallboxAttribute.GridMaxCurrentL3 = dto.GridMaxCurrentL3;

            // Each phase value is converted through its text form. Enum.TryParse accepts a member
            // name or any numeric string, so "L3" yields AcPhaseLineId.L3, while text that is
            // neither leaves the flag false.
            var outValueL1Parsed = Enum.TryParse(dto.SupplyGridPhaseConnectedToEVSEL1.ToString(), out AcPhaseLineId acPhaseLineId1);
            var outValueL2Parsed = Enum.TryParse(dto.SupplyGridPhaseConnectedToEVSEL2.ToString(), out AcPhaseLineId acPhaseLineId2);
            var outValueL3Parsed = Enum.TryParse(dto.SupplyGridPhaseConnectedToEVSEL3.ToString(), out AcPhaseLineId acPhaseLineId3);

            _netwb.Wallbox.WallboxAttribute.AcPhaseLineId1 = outValueL1Parsed ? acPhaseLineId1 : AcPhaseLineId.L1;
            _netwb.Wallbox.WallboxAttribute.AcPhaseLineId2 = outValueL2Parsed ? acPhaseLineId2 : AcPhaseLineId.L2;
            _netwb.Wallbox.WallboxAttribute.AcPhaseLineId3 = outValueL3Parsed ? acPhaseLineId3 : AcPhaseLineId.L3;
                    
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
