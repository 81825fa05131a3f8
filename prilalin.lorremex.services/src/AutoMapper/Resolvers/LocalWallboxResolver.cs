/*
 * Lets AutoMapper resolve the IWallboxDto and IWallboxAttributeDto interfaces from a repository
 * Wallbox. It always produces the concrete WallboxDto and WallboxAttributeDto, leaving field
 * copying to those maps.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Models;
using wallbox = prilalin.lorremex.repositories.Models.Wallbox;

namespace prilalin.lorremex.services.AutoMapper.Resolvers
{
    public class LocalWallboxResolver : ITypeConverter<wallbox, IWallboxDto>
    {
        public IWallboxDto Convert(wallbox source, IWallboxDto destination, ResolutionContext context)
        {
            return context.Mapper.Map<WallboxDto>(source);
        }
    }

    public class LocalWallboxAttributeResolver : ITypeConverter<wallbox, IWallboxAttributeDto>
    {
        public IWallboxAttributeDto Convert(wallbox source, IWallboxAttributeDto destination, ResolutionContext context)
        {
            return context.Mapper.Map<WallboxAttributeDto>(source);
        }
    }
}
