/*
 * Declares maintenance operations whose names separate local and remote variants, keyed by a
 * network uid, a network DTO or a wallbox serial number. FinalizeLocalMaintenanceAsync has three
 * overloads: network only, network with a wallbox sequence, and network with a single wallbox. The
 * local read returns the repository NetworkMaintenance model, while the remote read returns a
 * NetworkMaintenanceDto.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Maintenance.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IMaintenanceService
    {
        Task InsertMaintenanceAsync(MaintenanceDto maintenanceDto);

        Task DeleteMaintenanceAsync(string networkUid);

        Task<NetworkMaintenance> GetLocalAsync();

        Task JunkLocalAllInProgressMaintenance();

        Task JunkLocalMaintenanceAsync(NetworkDto networkDto);

        /// <summary>
        /// Conclude the maintenance of a network
        /// </summary>
        Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto);

        Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes);

        /// <summary>
        /// Conclude the maintenance of a bucket network
        /// </summary>
        Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto, IWallboxDto wallbox);

        Task<NetworkMaintenanceDto> GetRemoteAsync(string uid);

        Task<bool> IsRemoteMaintenanceAvailable(string networkUid);

        Task UpdateRemoteAllLocaleMaintenancesAsync();

        Task<bool> IsRemoteEvseAvailable(string wbSerial);

        Task InsertEvseInMaintenanceAsync(NetworkDto network, IWallboxDto wallbox);

        Task InsertLocalWallboxAssignedFwMaintenanceAsync(string serialNumber, string deviceProfileId, string assignedStm, string assignedEsp);

        Task DeleteRemoteMaintenanceNetworkAsync(string networkUid);

        Task DeleteRemoteMaintenanceWallboxAsync(string wallboxSerialNumber);

        /// <summary>
        /// Returns a named tuple, so callers get both whether the wallbox's network is in
        /// maintenance and that network's uid from one await.
        /// </summary>
        Task<(bool isMaintenance, string networkUid)> IsRemoteWallboxInsideANetworkInMaintenance(string serialNumber);
    }
}
