/*
 * Vehicle create, read, update and delete by string vehicle id. Create takes the attributes and
 * returns the full VehicleContract.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface IVehicleApiResource
{
    Task DeleteVehicle(string vehicleId);
    Task UpdateVehicle(string vehicleId, VehicleAttributesContract contract);
    Task<VehicleContract> CreateVehicle(VehicleAttributesContract contract);
    Task<VehicleContract> GetVehicle(string vehicleId);
}
