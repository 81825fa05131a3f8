using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IUpdateableFirmwaresRepository : IRepository<UpdateableFirmwares>
{
    /// <summary>
    /// Null when no update is pending for that wallbox.
    /// </summary>
    Task<UpdateableFirmwares> GetBySerial(string serialNumber);

    /// <summary>
    /// Drops the pending update of that wallbox, if there is one.
    /// </summary>
    Task DeleteUpdateableFirmwareIfNeeded(string serialNumber);

    /// <summary>
    /// Sets the assigned versions on the pending update of that wallbox, if there is one. An empty
    /// version leaves the stored one as it is.
    /// </summary>
    Task UpdateUpdateableFirmwareIfNeeded(string serialNumber, string stmVersion, string espVersion);
}

public class UpdateableFirmwaresRepository : BaseRepository<UpdateableFirmwares>, IUpdateableFirmwaresRepository
{
    public Task<UpdateableFirmwares> GetBySerial(string serialNumber) =>
        FirstWhereAsync("\"SerialNumber\" = ?", serialNumber);

    public Task DeleteUpdateableFirmwareIfNeeded(string serialNumber) =>
        DeleteWhereAsync("\"SerialNumber\" = ?", serialNumber);

    public async Task UpdateUpdateableFirmwareIfNeeded(string serialNumber, string stmVersion, string espVersion)
    {
        var updateable = await GetBySerial(serialNumber);
        if (updateable is null)
        {
            return;
        }

        var changed = false;
        if (!string.IsNullOrWhiteSpace(stmVersion) && updateable.AssignedStmVersion != stmVersion)
        {
            updateable.AssignedStmVersion = stmVersion;
            changed = true;
        }

        if (!string.IsNullOrWhiteSpace(espVersion) && updateable.AssignedEsp32Version != espVersion)
        {
            updateable.AssignedEsp32Version = espVersion;
            changed = true;
        }

        if (changed)
        {
            await UpdateAsync(updateable);
        }
    }
}
