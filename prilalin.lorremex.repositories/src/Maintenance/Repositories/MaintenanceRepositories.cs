/*
 * Repositories for the three maintenance tables. The network and wallbox ones add nothing to the
 * base class; the version one adds a lookup by serial number.
 */
using prilalin.lorremex.repositories.Maintenance.Models;

namespace prilalin.lorremex.repositories.Maintenance.Repositories;

public interface INetworkMaintenanceRepository : IRepository<NetworkMaintenance>
{
}

public class NetworkMaintenanceRepository : BaseRepository<NetworkMaintenance>, INetworkMaintenanceRepository
{
}

public interface IWallboxMaintenanceRepository : IRepository<WallboxMaintenance>
{
}

public class WallboxMaintenanceRepository : BaseRepository<WallboxMaintenance>, IWallboxMaintenanceRepository
{
}

public interface IWallboxVersionMaintenanceRepository : IRepository<WallboxVersionMaintenance>
{
    /// <summary>
    /// Null when no versions were chosen for that wallbox.
    /// </summary>
    Task<WallboxVersionMaintenance> GetBySerialNumber(string serialNumber);
}

public class WallboxVersionMaintenanceRepository : BaseRepository<WallboxVersionMaintenance>, IWallboxVersionMaintenanceRepository
{
    /// <summary>
    /// When several rows match, the one with the lowest Id is returned. A null serial matches
    /// nothing, since SQL NULL never compares equal, so the result is null.
    /// </summary>
    public Task<WallboxVersionMaintenance> GetBySerialNumber(string serialNumber) =>
        FirstWhereAsync("\"SerialNumber\" = ?", serialNumber);
}
