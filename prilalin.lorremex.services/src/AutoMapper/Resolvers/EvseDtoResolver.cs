/*
 * Two AutoMapper converters pick the concrete type behind IWallboxDto. One maps back to EvseDto by
 * checking for IUrban. The other builds WallboxDto or UrbanDto from an IEvse by socket count.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.services.AutoMapper.Resolvers
{
    public class EvseDtoResolver : ITypeConverter<IWallboxDto, EvseDto>
    {
        public EvseDto Convert(IWallboxDto source, EvseDto destination, ResolutionContext context)
        {
            if (source is IUrban)
                return context.Mapper.Map<EvseDto>((UrbanDto)source);

            // Sources that are not IUrban must be WallboxDto instances, since the cast throws
            // InvalidCastException otherwise.
            return context.Mapper.Map<EvseDto>((WallboxDto)source);
        }
    }

    public class IEvseDtoResolver : ITypeConverter<IEvse, IWallboxDto>
    {
        public IWallboxDto Convert(IEvse source, IWallboxDto destination, ResolutionContext context)
        {
            // The source must be an EvseDto for the cast. For example, one socket maps to
            // WallboxDto, while three map to UrbanDto.
            if (source.Sockets.Count() <= 1)
                return context.Mapper.Map<WallboxDto>((EvseDto)source);

            return context.Mapper.Map<UrbanDto>((EvseDto)source);
        }
    }
}
