/*
 * Last handler of the BLE configuration chain. It writes the combined network and wallbox
 * configuration to the device in one BLE call. Then it chooses how to persist the result: the
 * maintenance flow, nothing at all in offline mode, or a plain wallbox and network update. A
 * failed device write returns its state before any persistence.
 */
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;

public class DefaultBleHandler : BleHandler
{
    public DefaultBleHandler(
        IEvseService evseService,
        IMaintenanceService maintenanceService,
        IBleServiceWrapper wrapper,
        IWallboxService wallboxService,
        INetworkService networkService,
        bool isOcppEditingConfiguration,
        bool isInMaintenance,
        bool isOfflineMode)
        : base(evseService, maintenanceService, wrapper, wallboxService, networkService, isOcppEditingConfiguration, isInMaintenance, isOfflineMode)
    {
    }

    public override async Task<ChargerServiceState> HandleRequest(
        IWallboxDto wallboxDto,
        NetworkDto networkDto)
    {
        // The cancellation source is picked by network type and disposed at the end of the method.
        // networkDto is dereferenced here, so this handler needs a non-null network, unlike the
        // base helpers.
        using var cts = BleServiceWrapper.GetCancellationTokenSource(networkDto.NetworkAttributeDto.NetworkType);

        var networkWallboxDto = new NetworkWallboxDto(networkDto, wallboxDto);

        var writeResult = await _wrapper.WriteConfigurationAsync(networkWallboxDto, cts);
        // Any state other than WriteConfigurationDone is returned to the caller unchanged, and
        // nothing is saved.
        if (writeResult.State != ChargerServiceState.WriteConfigurationDone)
        {
            return writeResult.State;
        }

        // Maintenance is checked before offline mode, so with both flags set the maintenance path
        // runs.
        if (IsInMaintenance)
        {
            await _maintenanceService.FinalizeLocalMaintenanceAsync(networkDto, wallboxDto);
            return await FinalizeInMaintenanceNetwork(wallboxDto, networkDto);
        }
        if (IsOfflineMode)
        {
            // In offline mode the device is configured, but neither the wallbox nor the network is
            // saved.
            return ChargerServiceState.CS_SUCCESS;
        }

        await UpdateWallboxesAndNetwork(wallboxDto, networkDto);
        return ChargerServiceState.CS_SUCCESS;
    }

    /// <summary>
    /// Saves the wallbox and network, then deletes the maintenance record by network Uid. A
    /// ConnectivityException from either step becomes CS_IS_OFFLINE, so a completed wallbox update
    /// can still report offline if the delete fails. Other exceptions propagate.
    /// </summary>
    private async Task<ChargerServiceState> FinalizeInMaintenanceNetwork(
        IWallboxDto wallboxDto,
        NetworkDto networkDto)
    {
        try
        {
            await UpdateWallboxesAndNetwork(wallboxDto, networkDto);
            await _maintenanceService.DeleteMaintenanceAsync(networkDto.Uid);
            return ChargerServiceState.CS_SUCCESS;
        }
        catch (ConnectivityException)
        {
            return ChargerServiceState.CS_IS_OFFLINE;
        }
    }
}
