/*
 * AutoMapper maps between wallbox and network DTOs and their maintenance storage models. Wallbox
 * maps run one way and flatten the nested attribute object. Network maps run both ways, flattening
 * NetworkAttributeDto into flat fields and rebuilding it. Ignored members such as Id, IsNew,
 * UpdateNeeded, Stage and NetworkMaintenanceId keep the destination's existing or default value,
 * so the caller sets them.
 */
using System.Text.Json;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Maintenance.Models;

namespace prilalin.lorremex.services.AutoMapper
{
    public class MaintenanceProfile : Profile
    {
        public MaintenanceProfile()
        {
            // IncludeMembers fills destination members not matched on the wallbox itself from
            // s.WallboxAttribute, using the IWallboxAttributeDto map below. That map must stay
            // registered in this profile. SerialNumber is taken from the wallbox here.
            CreateMap<IWallboxDto, WallboxMaintenance>()
                .IncludeMembers(s => s.WallboxAttribute)
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.NetworkMaintenanceId, opt => opt.Ignore())
                .ForMember(d => d.IsNew, opt => opt.Ignore())
                .ForMember(d => d.UpdateNeeded, opt => opt.Ignore())
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber));

            // SerialNumber is ignored in this map so the value from the wallbox map is not
            // overwritten. OperationgMode is stored as its integer value. Schedules is stored as a
            // JSON string written with default serializer options, so property names keep their C#
            // casing.
            CreateMap<IWallboxAttributeDto, WallboxMaintenance>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.SerialNumber, opt => opt.Ignore())
                .ForMember(d => d.IsNew, opt => opt.Ignore())
                .ForMember(d => d.UpdateNeeded, opt => opt.Ignore())
                .ForMember(d => d.NetworkMaintenanceId, opt => opt.Ignore())
                .ForMember(d => d.OperationgMode, opt => opt.MapFrom(o => (int)o.OperationgMode))
                .ForMember(d => d.Schedules, opt => opt.MapFrom(o => JsonSerializer.Serialize(o.Schedules, default(JsonSerializerOptions))))
                .ForMember(d => d.MaxRechargePower, opt => opt.MapFrom(o => o.MaxRechargePower));

            // The DTO's Id goes into AssetId, while the maintenance row's own Id and Stage are
            // left untouched. Each remaining field is copied from the nested NetworkAttributeDto.
            // Note the casing change from IsPhotovoltaicThreePhase to IsPhotovoltaicThreephase.
            CreateMap<NetworkDto, NetworkMaintenance>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.AssetId, opt => opt.MapFrom(o => o.Id))
                .ForMember(d => d.Stage, opt => opt.Ignore())
                .ForMember(d => d.DisplayName, opt => opt.MapFrom(o => o.NetworkAttributeDto.DisplayName))
                .ForMember(d => d.NetworkType, opt => opt.MapFrom(o => o.NetworkAttributeDto.NetworkType))
                .ForMember(d => d.GridIsThreePhase, opt => opt.MapFrom(o => o.NetworkAttributeDto.GridIsThreePhase))
                .ForMember(d => d.SupplyMaxPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.SupplyMaxPower))
                .ForMember(d => d.ChargersMaxPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.ChargersMaxPower))
                .ForMember(d => d.IsPhotovoltaic, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsPhotovoltaic))
                .ForMember(d => d.IsPhotovoltaicThreephase, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsPhotovoltaicThreePhase))
                .ForMember(d => d.IsAccumulation, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsAccumulation))
                .ForMember(d => d.PhotovoltaicPeakPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.PhotovoltaicPeakPower))
                .ForMember(d => d.AccumulationMaxPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.AccumulationMaxPower))
                .ForMember(d => d.Arera, opt => opt.MapFrom(o => o.NetworkAttributeDto.Arera))
                .ForMember(d => d.TimeZone, opt => opt.MapFrom(o => o.NetworkAttributeDto.TimeZone))
                .ForMember(d => d.SlaveNumber, opt => opt.MapFrom(o => o.NetworkAttributeDto.SlaveNumber));

            // This map reverses the one above. AssetId becomes the DTO's Id, and a new
            // NetworkAttributeDto is built from the flat fields. A null TimeZone becomes an empty
            // string. NetworkCountersDto and Description are not filled from the maintenance
            // record.
            CreateMap<NetworkMaintenance, NetworkDto>()
                .ForMember(d => d.Id, opt => opt.MapFrom(o => o.AssetId))
                .ForMember(d => d.Uid, opt => opt.MapFrom(o => o.Uid))
                .ForMember(d => d.NetworkCountersDto, opt => opt.Ignore())
                .ForMember(d => d.NetworkAttributeDto, opt => opt.MapFrom(o => new NetworkAttributeDto
                {
                    DisplayName = o.DisplayName,
                    NetworkType = o.NetworkType,
                    GridIsThreePhase = o.GridIsThreePhase,
                    SupplyMaxPower = o.SupplyMaxPower,
                    ChargersMaxPower = o.ChargersMaxPower,
                    IsPhotovoltaic = o.IsPhotovoltaic,
                    IsPhotovoltaicThreePhase = o.IsPhotovoltaicThreephase,
                    IsAccumulation = o.IsAccumulation,
                    PhotovoltaicPeakPower = o.PhotovoltaicPeakPower,
                    AccumulationMaxPower = o.AccumulationMaxPower,
                    Arera = o.Arera,
                    SlaveNumber = o.SlaveNumber,
                    TimeZone = o.TimeZone ?? ""
                }))
                .ForMember(d => d.Description, opt => opt.Ignore());
        }
    }
}
