/*
 * Resolves the ISocket interface from a SocketContract by always mapping to the concrete
 * SocketDto, so destinations typed as ISocket receive a SocketDto.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper.Resolvers
{
    public class SocketContractResolver : ITypeConverter<SocketContract, ISocket>
    {
        public ISocket Convert(SocketContract source, ISocket destination, ResolutionContext context)
        {
            return context.Mapper.Map<SocketDto>(source);
        }
    }
}
