using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel;

namespace prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;

/// <summary>
/// The steps that end the master/slave power pages (the power page and, on a three-phase grid,
/// the per-phase current page), whichever of the two is the last one shown.
/// </summary>
internal static class MasterSlaveConfigurationSteps
{
    /// <summary>
    /// Pairing a new master: the wiring page on a three-phase grid, otherwise the page that follows
    /// the wiring. The wallbox travels with the network copy that holds the new values.
    /// </summary>
    internal static async Task PushNextPairingPage(BaseViewModel viewModel, NetworkDto network, IWallboxDto master)
    {
        var pairingWallbox = new NetworkWallboxDto(network, master);
        if (network.NetworkAttributeDto.GridIsThreePhase)
        {
            await viewModel.PushMasterSlaveWiring(MasterSlaveWiringDto.Create(pairingWallbox));
            return;
        }

        await viewModel.PushNextPageAfterWiring(pairingWallbox, true);
    }

    /// <summary>
    /// Editing a network under maintenance: a network with its master goes to the success page,
    /// which writes the master over Bluetooth and saves both; without a master only the network is
    /// saved and the maintenance released. Offline, the finalized record waits on the blocking page.
    /// </summary>
    internal static async Task ApplyEdit(BaseViewModel viewModel, INetworkService networkService, IMaintenanceService maintenanceService,
        NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto)
    {
        var (updateAction, wallbox) = networkUpdateDto.UpdateNeeded(wallboxes);
        if (updateAction == NetworkUpdateDto.UpdateAction.TbNetworkAndWbAndBleUpdate)
        {
            await viewModel.PushSuccessPage(SuccessPageDto.CreateForMaintenanceFromEditNetwork(wallbox, network));
            return;
        }

        await maintenanceService.FinalizeLocalMaintenanceAsync(network);
        if (viewModel.IsOffline)
        {
            await viewModel.PushBlockingPage(BlockingPageDto.CreateForMaintenanceMode());
            return;
        }

        await networkService.UpdateNetworkAsync(network);
        await maintenanceService.DeleteMaintenanceAsync(network.Uid);
        await MainThread.InvokeOnMainThreadAsync(viewModel.PopToRoot);
    }
}
