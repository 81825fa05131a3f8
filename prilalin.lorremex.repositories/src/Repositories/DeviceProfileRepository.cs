/*
 * Finds a device profile from a wallbox serial number in two steps: a helper turns the serial
 * number into a profile name, then the first stored profile with exactly that name is returned.
 */
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IDeviceProfileRepository : IRepository<DeviceProfile>
{
    /// <summary>
    /// The profile named by the code inside the serial number, or null.
    /// </summary>
    Task<DeviceProfile> GetBySerialNumberAsync(string serialNumber);
}

public class DeviceProfileRepository : BaseRepository<DeviceProfile>, IDeviceProfileRepository
{
    public Task<DeviceProfile> GetBySerialNumberAsync(string serialNumber)
    {
        var name = DeviceProfileHelper.GetNameBySerialNumber(serialNumber);
        // When the helper yields no name, an already completed null task is returned and no query
        // runs.
        return name is null
            ? Task.FromResult<DeviceProfile>(null)
            : FirstWhereAsync("\"Name\" = ?", name);
    }
}
