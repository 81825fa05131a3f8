/*
 * Registers AutoMapper maps that turn socket charge-session responses and socket session users
 * into the shared DTOs, for use once the profile is added to a mapper configuration.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper;

public class SocketProfile : Profile
{
    public SocketProfile()
    {
        // UserId is ignored, so it is left at its default unless set elsewhere; members not named
        // here still map by matching names.
        CreateMap<SocketChargeSessionResponseContract, ChargeSessionDto>()
            .ForMember(x => x.StartTime, opt => opt.MapFrom(o => o.StartTime))
            .ForMember(x => x.ChargeTime, opt => opt.MapFrom(o => o.ChargeTime))
            .ForMember(x => x.SessionId, opt => opt.MapFrom(o => o.SessionId))
            .ForMember(x => x.UserId, opt => opt.Ignore())
            .ForMember(x => x.LastChargingCurrentInstantL1, opt => opt.MapFrom(o => o.LastChargingCurrentInstantL1))
            .ForMember(x => x.LastChargingCurrentInstantL2, opt => opt.MapFrom(o => o.LastChargingCurrentInstantL2))
            .ForMember(x => x.LastChargingCurrentInstantL3, opt => opt.MapFrom(o => o.LastChargingCurrentInstantL3));
        
        // Every property here maps only by matching name, so renaming one side needs an explicit
        // ForMember.
        CreateMap<SocketChargeSessionUserContract, SocketChargeSessionUserDto>();
    }
}
