/*
 * Converts an EvseDto into a WallboxDto using the first socket flagged as primary to supply its
 * unique id, serial number and device token.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.AutoMapper
{
    public class EvseContractProfile : Profile
    {

        public EvseContractProfile()
        {
            // Each member calls First on the sockets, so mapping throws InvalidOperationException
            // when no socket is primary; the single socket token pairs the primary socket's device
            // token with the EVSE's own serial number.
            CreateMap<EvseDto, WallboxDto>()
                .ForMember(d => d.UniqueId, opt => opt.MapFrom(o => o.Sockets.First(o => o.IsPrimary).Id))
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.Sockets.First(o => o.IsPrimary).SerialNumber))
                .ForMember(d => d.Sockets, opt => opt.MapFrom(o => new List<SocketTokenDto> { new SocketTokenDto(o.Sockets.First(o => o.IsPrimary).DeviceToken, o.SerialNumber) }));
        }
    }
}
