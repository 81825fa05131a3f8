/*
 * Creates, reads, updates and deletes vehicle records through IVehicleApiResource, with AutoMapper
 * turning DTOs into request contracts and response contracts back into VehicleDto. Create, get and
 * update ask IConnectionService first and throw ConnectivityException before any mapping or remote
 * call when it reports a disconnect, while delete forwards straight to the API. No state is held
 * beyond the three injected dependencies.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Resources;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.services.Services
{
    public class VehicleService : IVehicleService
    {
        /// <summary>
        /// Consulted at the start of create, get and update only.
        /// </summary>
        private readonly IConnectionService _connectionService;
        private readonly IVehicleApiResource _vehicleApiResource;
        private readonly IMapper _mapper;

        public VehicleService(IMapper mapper, IVehicleApiResource vehicleApiResource, IConnectionService connectionService)
        {
            _mapper = mapper;
            _vehicleApiResource = vehicleApiResource;
            _connectionService = connectionService;
        }

        /// <summary>
        /// Throws ConnectivityException before calling the API when offline.
        /// </summary>
        public async Task<VehicleDto> CreateVehicleAsync(VehicleAttributesDto vehicleAttributes)
        {
            if (_connectionService.IsDisconnected())
                throw new ConnectivityException();

            var vehicleAttributesContract = _mapper.Map<VehicleAttributesContract>(vehicleAttributes);

            var vehicleContract = await _vehicleApiResource.CreateVehicle(vehicleAttributesContract);

            // The result is built from the contract the API returned, not from the input
            // attributes, so the caller gets what the API sent back rather than an echo of its own
            // input.
            return _mapper.Map<VehicleDto>(vehicleContract);
        }

        /// <summary>
        /// Has no connectivity check, unlike create and update, so offline failures come from the
        /// API call.
        /// </summary>
        public async Task DeleteVehicleAsync(string vehicleId)
        {
            await _vehicleApiResource.DeleteVehicle(vehicleId);
        }

        public async Task<VehicleDto> GetVehicleAsync(string vehicleId)
        {
            if (_connectionService.IsDisconnected())
                throw new ConnectivityException();

            return _mapper.Map<VehicleDto>(await _vehicleApiResource.GetVehicle(vehicleId));
        }

        public async Task UpdateVehicleAsync(string vehicleId, VehicleAttributesDto vehicleAttributes)
        {
            if (_connectionService.IsDisconnected())
                throw new ConnectivityException();

            // Update returns nothing, so a caller that needs the stored vehicle has to fetch it
            // again with GetVehicleAsync.
            var vehicleAttributesContract = _mapper.Map<VehicleAttributesContract>(vehicleAttributes);

            await _vehicleApiResource.UpdateVehicle(vehicleId, vehicleAttributesContract);
        }
    }
}
