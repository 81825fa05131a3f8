/*
 * Network maintenance state. It is looked up by network uid or by an EVSE serial number, set from
 * a request that returns a bool, and removed by network uid.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using ApiContracts.Request;

public interface IMaintenanceApiResource
{
    Task<NetworkInMaintenanceContract> GetNetworkInMaintenanceByUid(string uid);
    Task<bool> PutNetworkInMaintenance(PutNetworkInMaintenanceRequestContract putNetworkInMaintenanceRequestContract);
    Task RemoveMaintenance(string networkUid);
    Task<NetworkInMaintenanceContract> GetNetworkInMaintenanceBySerialNumber(string serialNumber);
}
