using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper.Resolvers
{
    /// <summary>
    /// Turns a backend charger into the app model, choosing the concrete type by how many sockets
    /// the charger reports.
    /// </summary>
    public class EvseContractResolver : ITypeConverter<EvseContract, IWallboxDto>
    {
        /// <summary>
        /// Zero or one socket gives a WallboxDto. Two or more give an UrbanDto. For example, 2
        /// sockets map to UrbanDto.
        /// </summary>
        public IWallboxDto Convert(EvseContract source, IWallboxDto destination, ResolutionContext context)
        {
            // If the EVSE Contract has multiple sockets, it's an UrbanDto, otherwise it's a WallboxDto.
            if (source.Sockets.Count <= 1)
                return context.Mapper.Map<WallboxDto>(source);

            // Only reached when the contract has at least two sockets.
            return context.Mapper.Map<UrbanDto>(source);
        }
    }
}
