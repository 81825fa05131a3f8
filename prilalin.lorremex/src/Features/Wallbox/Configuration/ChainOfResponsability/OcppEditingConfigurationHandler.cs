/*
 * Handles a request only when the OCPP-editing flag is set, and forwards it otherwise. To enable
 * OCPP, it writes the OCPP configuration to the device twice: first with the mode switched off and
 * then with it on. To disable OCPP, it writes once and clears the OCPP ID. Only after the device
 * writes succeed are the EVSE OCPP attributes and the network saved.
 */
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Extensions;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;

public class OcppEditingConfigurationHandler : BleHandler
{
    public OcppEditingConfigurationHandler (
        IEvseService evseService,
        IMaintenanceService maintenanceService,
        IBleServiceWrapper wrapper,
        IWallboxService wallboxService,
        INetworkService networkService,
        bool isOcppEditingConfiguration,
        bool isInMaintenance,
        bool isOfflineMode) 
        : base(evseService, maintenanceService, wrapper,wallboxService,networkService, isOcppEditingConfiguration, isInMaintenance, isOfflineMode)
    {

    }

    public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto,
        NetworkDto networkDto)
    {
        // When the flag is off, this handler only forwards the request. Without a successor the
        // result is CS_ERROR_DEFAULT.
        if (!IsOcppEditingConfiguration)
        {
            if (successor is not null)
            {
                return await successor.HandleRequest(wallboxDto, networkDto);
            }

            return ChargerServiceState.CS_ERROR_DEFAULT;
        }

        wallboxDto.DisableAutomaticUpdateIfOcppEnabled();


        // One cancellation source with the long timeout covers both writes, so the two writes
        // share that single timeout.
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.LongCancellationTokenTimeout);

        if (wallboxDto.WallboxAttribute.IsOcppMode)
        {
            var originalOcppServer = wallboxDto.WallboxAttribute.OcppServer;
            var originalOcppId = wallboxDto.WallboxAttribute.OcppId;
            wallboxDto.WallboxAttribute.IsOcppMode = false;
            BleServiceResult firstOcppResult;
            try
            {
                firstOcppResult = await _wrapper.WriteOcppConfiguration(wallboxDto, cts);
            }
            finally
            {
                // Server and ID are put back in case the first write changed them on the DTO, and
                // the mode is on again even when the write failed, so a retry enables OCPP too.
                wallboxDto.WallboxAttribute.OcppId = originalOcppId;
                wallboxDto.WallboxAttribute.OcppServer = originalOcppServer;
                wallboxDto.WallboxAttribute.IsOcppMode = true;
            }

            // A failed first write returns its state, and the DTO has already been restored by the
            // finally block, so the caller sees the original OCPP mode, server and ID.
            if (firstOcppResult.State != ChargerServiceState.OcppConfigurationWritten)
            {
                return firstOcppResult.State;
            }

            // The second write sends the restored server and ID with the mode on. The backend is
            // saved only if this write also reports OcppConfigurationWritten.
            var secondOcppResult = await _wrapper.WriteOcppConfiguration(wallboxDto, cts);
            if (secondOcppResult.State != ChargerServiceState.OcppConfigurationWritten)
            {
                return secondOcppResult.State;
            }


            await InnerSave(wallboxDto, networkDto);

            return ChargerServiceState.CS_SUCCESS;
        }

        // When OCPP is not enabled, one write is enough.
        var result = await _wrapper.WriteOcppConfiguration(wallboxDto, cts);
        if (result.State != ChargerServiceState.OcppConfigurationWritten)
        {
            return result.State;
        }

        // The ID is cleared only after the device write, so the device got the ID as it was while
        // the backend receives an empty one.
        wallboxDto.WallboxAttribute.OcppId = "";

        await InnerSave(wallboxDto, networkDto);

        return ChargerServiceState.CS_SUCCESS;
    }

    /// <summary>
    /// Patches the EVSE found by serial number with the OCPP mode, the server and one socket entry
    /// keyed by the same serial number, then saves the network through the base helper. A failing
    /// EVSE patch stops the network save.
    /// </summary>
    private async Task InnerSave(IWallboxDto wallboxDto, NetworkDto networkDto)
    {
        await UpdateEvseAndNetwork(async () =>
        {
            await _evseService.UpdateEvseAttributesAsync(wallboxDto.SerialNumber, new PatchEvseOcppDto()
            {
                IsOcppMode = wallboxDto.WallboxAttribute.IsOcppMode,
                OcppServer = wallboxDto.WallboxAttribute.OcppServer,
                Sockets = [new PatchOcppSocketDto()
                {
                    SerialNumber = wallboxDto.SerialNumber,
                    OcppId = wallboxDto.WallboxAttribute.OcppId
                }]
            });
        }, networkDto);
    }
}
