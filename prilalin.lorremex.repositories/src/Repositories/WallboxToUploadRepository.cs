/*
 * Drops every queued offline settings edit of one wallbox, matched by serial number, so several
 * queued rows for that wallbox go in one delete.
 */
using prilalin.lorremex.repositories.Models.OfflineEditModels;

namespace prilalin.lorremex.repositories;

public interface IWallboxToUploadRepository : IRepository<WallboxToUpload>
{
    Task DeleteAllLocalRecordsBySerialNumber(string serialNumber);
}

public class WallboxToUploadRepository : BaseRepository<WallboxToUpload>, IWallboxToUploadRepository
{
    public Task DeleteAllLocalRecordsBySerialNumber(string serialNumber) =>
        DeleteWhereAsync("\"SerialNumber\" = ?", serialNumber);
}
