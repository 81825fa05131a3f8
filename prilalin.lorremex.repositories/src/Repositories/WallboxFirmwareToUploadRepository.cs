/*
 * Reads and clears the queue of firmware versions read offline from wallboxes: the lookup by
 * serial number returns the first queued row, and DeleteAllAsync empties the whole table.
 */
using prilalin.lorremex.repositories.Models.OfflineEditModels;

namespace prilalin.lorremex.repositories;

public interface IWallboxFirmwareToUploadRepository : IRepository<WallboxFirmwareToUpload>
{
    /// <summary>
    /// Null when nothing is waiting for that wallbox.
    /// </summary>
    Task<WallboxFirmwareToUpload> GetBySerialNumber(string serialNumber);

    Task DeleteAllAsync();
}

public class WallboxFirmwareToUploadRepository : BaseRepository<WallboxFirmwareToUpload>, IWallboxFirmwareToUploadRepository
{
    public Task<WallboxFirmwareToUpload> GetBySerialNumber(string serialNumber) =>
        FirstWhereAsync("\"SerialNumber\" = ?", serialNumber);

    /// <summary>
    /// Removes the rows of every wallbox at once, not just those of one.
    /// </summary>
    public Task DeleteAllAsync() => Connection.DeleteAllAsync<WallboxFirmwareToUpload>();
}
