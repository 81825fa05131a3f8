/*
 * Reads device profiles asynchronously, either one by name or all of them.
 */
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.Resources;

public interface IDeviceProfileApiResource
{
    Task<DeviceProfileContract> GetByName(string name);
    Task<IEnumerable<DeviceProfileContract>> GetAll();
}
