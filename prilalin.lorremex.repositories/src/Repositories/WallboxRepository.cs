using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IWallboxRepository : IRepository<Wallbox>
{
    /// <summary>
    /// Null when no local wallbox has that serial number.
    /// </summary>
    Task<Wallbox> GetFromSerialNumberAsync(string serialNumber);
}

public class WallboxRepository : BaseRepository<Wallbox>, IWallboxRepository
{
    public Task<Wallbox> GetFromSerialNumberAsync(string serialNumber) =>
        FirstWhereAsync("\"SerialNumber\" = ?", serialNumber);
}
