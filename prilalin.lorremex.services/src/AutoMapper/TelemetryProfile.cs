/*
 * Defines AutoMapper maps both ways between telemetry filter DTOs and their request contracts, and
 * one map from the telemetry charge-session contract to the shared charge-session DTO. The base
 * filter pair is mapped first, and each derived filter pair pulls in its rules through
 * IncludeBase, so a rule added to the base pair also reaches the device, user and network filters.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Telemetry;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;

namespace prilalin.lorremex.services.AutoMapper;

public class TelemetryProfile : Profile
{
    public TelemetryProfile()
    {
        //Mapper for building filters
        CreateMap<BaseTelemetryFilterDto, BaseTelemetryFilterRequestContract>()
            .ReverseMap();
        // ReverseMap also builds the contract-to-DTO direction, so a request contract can be
        // turned back into a filter DTO.
        CreateMap<DeviceTelemetryFilterDto, DeviceTelemetryFilterRequestContract>()
            .IncludeBase<BaseTelemetryFilterDto, BaseTelemetryFilterRequestContract>()
            .ReverseMap();
        CreateMap<UserTelemetryFilterDto, UserTelemetryFilterRequestContract>()
            .IncludeBase<BaseTelemetryFilterDto, BaseTelemetryFilterRequestContract>()
            .ReverseMap();
        CreateMap<NetworkTelemetryFilterDto, NetworkTelemetryFilterRequestContract>()
            .IncludeBase<BaseTelemetryFilterDto, BaseTelemetryFilterRequestContract>()
            .ReverseMap();
        
        
        // Members whose names differ, such as ChargeEnergy to DeliveredEnergyAsWattHour, need
        // MapFrom. User is ignored, so only UserId comes across.
        CreateMap<ChargeSessionContract, ChargeSessionDto>()
            .ForMember(x => x.StartTime, opt => opt.MapFrom(o => o.StartTime))
            .ForMember(x => x.SessionId, opt => opt.MapFrom(o => o.SessionId))
            .ForMember(x => x.ChargeTime, opt => opt.MapFrom(o => o.ChargeTime))
            .ForMember(x => x.DeliveredEnergyAsWattHour, opt => opt.MapFrom(o => o.ChargeEnergy))
            .ForMember(x => x.InstantPowerAsWatt, opt => opt.MapFrom(o => o.InstantChargePower))
            .ForMember(x => x.UserId, opt => opt.MapFrom(o => o.UserId))
            .ForMember(x => x.User, opt => opt.Ignore())
            .ForMember(x => x.LastChargingCurrentInstantL1, opt => opt.MapFrom(o => o.LastChargingCurrentInstantL1))
            .ForMember(x => x.LastChargingCurrentInstantL2, opt => opt.MapFrom(o => o.LastChargingCurrentInstantL2))
            .ForMember(x => x.CurrentlyChargingInThreePhase, opt => opt.MapFrom(o => o.EvseIsThreePhase));
    }
}
