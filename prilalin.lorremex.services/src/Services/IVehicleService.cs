using prilalin.lorremex.common.Dtos;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for the vehicle of the authenticated user.
    /// </summary>
    public interface IVehicleService
    {
        /// <summary>
        /// Get the vehicle information given the user authenticated
        /// </summary>
        Task<VehicleDto> GetVehicleAsync(string vehicleId);

        /// <summary>
        /// Update the VehicleDto in local db, in relation to the user (email) stored in the local db
        /// </summary>
        /// <param name="vehicleAttributes">The vehicle atrributes to update</param>
        Task UpdateVehicleAsync(string vehicleId, VehicleAttributesDto vehicleAttributes);

        /// <summary>
        /// Delete the VehicleDto in local db
        /// </summary>
        Task DeleteVehicleAsync(string vehicleId);

        /// <summary>
        /// Create a new vehicle and if attached to a user exist set the relation between this vehicle and user
        /// </summary>
        Task<VehicleDto> CreateVehicleAsync(VehicleAttributesDto vehicleAttributes);
    }
}
