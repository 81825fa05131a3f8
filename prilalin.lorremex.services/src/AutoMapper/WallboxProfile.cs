/*
 * Registers AutoMapper maps that move wallbox data between the service DTOs, the repository
 * Wallbox entity, offline-edit upload records and external API contracts. The attribute DTO is
 * flattened into the single Wallbox entity through IncludeMembers. Reading an entity back into the
 * interface DTOs is done entirely by the resolver classes. Schedules are stored on entities and
 * upload records as JSON strings and parsed back into ScheduleDto lists with the GetSchedule
 * extension. The maps are only declared here; AutoMapper picks one by the source and destination
 * type pair each time Map is called.
 */
using System.Collections.Generic;
using System.Text.Json;
using AutoMapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.AutoMapper.Resolvers;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services.Dtos;

namespace prilalin.lorremex.services.AutoMapper
{
    /// <summary>
    /// All configuration happens in the constructor, so every map below exists as soon as the
    /// profile is added to a mapper configuration.
    /// </summary>
    public class WallboxProfile: Profile
    {

        public WallboxProfile()
        {
            // IncludeMembers fills the remaining Wallbox members from WallboxAttribute, which
            // relies on the IWallboxAttributeDto to Wallbox map further down. The DTO Id goes to
            // EntityId, not Id, so the entity's own key is never set from the DTO. Ignored members
            // such as the device tokens keep their existing values when mapping onto a loaded
            // entity, or their defaults on a new one.
            CreateMap<IWallboxDto, Wallbox>()
                .IncludeMembers(s => s.WallboxAttribute)
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.BleDeviceId, opt => opt.Ignore())
                .ForMember(d => d.ConnectionDate, opt => opt.Ignore())
                .ForMember(d => d.Deleted, opt => opt.Ignore())
                .ForMember(d => d.DeviceToken, opt => opt.Ignore())
                .ForMember(d => d.DeviceTokenSocket2, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.MapFrom(o => o.Id));

            // ConvertUsing hands the whole conversion to LocalWallboxResolver, so no member rules
            // configured here apply to this direction.
            CreateMap<Wallbox, IWallboxDto>()
                .ConvertUsing<LocalWallboxResolver>();
            
            // Same member rules as the interface map above, but for the concrete WallboxDto.
            // ReverseMap also registers Wallbox to WallboxDto.
            CreateMap<WallboxDto, Wallbox>()
                .IncludeMembers(s => s.WallboxAttribute)
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.BleDeviceId, opt => opt.Ignore())
                .ForMember(d => d.ConnectionDate, opt => opt.Ignore())
                .ForMember(d => d.Deleted, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.MapFrom(o => o.Id))
                .ForMember(d => d.DeviceToken, opt => opt.Ignore())
                .ForMember(d => d.DeviceTokenSocket2, opt => opt.Ignore())
                .ReverseMap();


            // Builds the flat upload record by pulling only the offline-editable settings from the
            // nested WallboxAttribute. ReverseMap registers the WallboxToUploadDto to IWallboxDto
            // direction as well.
            CreateMap<IWallboxDto, WallboxToUploadDto>()
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.Schedules, opt => opt.MapFrom(o => o.WallboxAttribute.Schedules))
                .ForMember(d => d.Scheduling, opt => opt.MapFrom(o => o.WallboxAttribute.Scheduling))
                .ForMember(d => d.ThreePhaseAutoSwitchOn, opt => opt.MapFrom(o => o.WallboxAttribute.ThreePhaseAutoSwitchOn))
                .ForMember(d => d.SupplyGridCurrentExtendedRangeSensorOn, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn))
                .ForMember(d => d.DryContact, opt => opt.MapFrom(o => o.WallboxAttribute.DryContact))
                .ForMember(d => d.SCCLimit, opt => opt.MapFrom(o => o.WallboxAttribute.SCCLimit))
                .ForMember(d => d.Autostart, opt => opt.MapFrom(o => o.WallboxAttribute.Autostart))
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => o.WallboxAttribute.Updated))
                .ReverseMap();

            // A null schedule list and an empty one are both stored as null rather than "[]". For
            // example, zero schedules give null, while two schedules give a JSON array string with
            // two elements. Id is ignored so the stored record keeps its own key.
            CreateMap<WallboxToUploadDto, WallboxToUpload>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Schedules, opt => opt.MapFrom((s, d) =>
                    s.Schedules == null || s.Schedules.Count == 0 ? null : JsonSerializer.Serialize(s.Schedules)));


           

            // Favorite flag, per-side EVSE state, charge sessions and master/slave flag have no
            // source on the wallbox DTO. These members are left untouched by this map.
            CreateMap<IWallboxDto, FavoriteWallboxDto>()
                .ForMember(d => d.IsFavorite, opt => opt.Ignore())
                .ForMember(d => d.EvseStateVerboseDtoLeft, opt => opt.Ignore())
                .ForMember(d => d.EvseStateVerboseDtoRight, opt => opt.Ignore())
                .ForMember(d => d.ChargeSessionDtoLeft, opt => opt.Ignore())
                .ForMember(d => d.ChargeSessionDtoRight, opt => opt.Ignore())
                .ForMember(d => d.IsMasterSlaveManaged, opt => opt.Ignore())
                .ReverseMap();

            // Same ignored members as the FavoriteWallboxDto map, plus Sockets, which this map
            // also never fills.
            CreateMap<WallboxDto, FavoriteEvseDto>()
                .ForMember(d => d.IsFavorite, opt => opt.Ignore())
                .ForMember(d => d.EvseStateVerboseDtoLeft, opt => opt.Ignore())
                .ForMember(d => d.EvseStateVerboseDtoRight, opt => opt.Ignore())
                .ForMember(d => d.ChargeSessionDtoLeft, opt => opt.Ignore())
                .ForMember(d => d.ChargeSessionDtoRight, opt => opt.Ignore())
                .ForMember(d => d.IsMasterSlaveManaged, opt => opt.Ignore())
                .ForMember(d => d.Sockets, opt => opt.Ignore())
                .ReverseMap();

            //OfflineEdit mapping
            CreateMap<WallboxToUpload, WallboxToUploadDto>()
                .ForMember(d => d.Schedules, opt => opt.MapFrom((s, d) => !string.IsNullOrEmpty(s.Schedules) ? new List<ScheduleDto>().GetSchedule(s.Schedules) : null));




            // Flattens attribute settings onto the entity. OperationgMode is cast from its enum to
            // int for storage, and the same JSON text is written to both Schedules and
            // SchedulesDTO. Unlike the upload map, there is no empty check here, so an empty list
            // is stored as "[]". A null list becomes the JSON literal "null".
            CreateMap<IWallboxAttributeDto, Wallbox>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.BleDeviceId, opt => opt.Ignore())
                .ForMember(d => d.WallboxName, opt => opt.MapFrom(o => o.WallboxName))
                .ForMember(d => d.ConnectionDate, opt => opt.Ignore())
                .ForMember(d => d.SerialNumber, opt => opt.Ignore())
                .ForMember(d => d.Deleted, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.Ignore())
                .ForMember(d => d.DeviceProfileId, opt => opt.Ignore())
                .ForMember(d => d.WallboxType, opt => opt.Ignore())
                .ForMember(d => d.DeviceToken, opt => opt.Ignore())
                .ForMember(d => d.DeviceTokenSocket2, opt => opt.Ignore())
                .ForMember(d => d.OperationgMode, opt => opt.MapFrom((o => (int)o.OperationgMode)))
                .ForMember(d => d.ThreePhaseAutoSwitchOn, opt => opt.MapFrom(o => o.ThreePhaseAutoSwitchOn))
                .ForMember(d => d.DryContact, opt => opt.MapFrom(o => o.DryContact))
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => o.Updated))
                .ForMember(d => d.WarrantyExpiration, opt => opt.MapFrom(o => o.WarrantyExpiration))
                .ForMember(d => d.Schedules, opt => opt.MapFrom(o => JsonSerializer.Serialize(o.Schedules, default(JsonSerializerOptions))))
                .ForMember(d => d.SchedulesDTO, opt => opt.MapFrom(o => JsonSerializer.Serialize(o.Schedules, default(JsonSerializerOptions))))
                .ForMember(d => d.ConnectivityTypeForScenario, opt => opt.MapFrom(o => o.ConnectivityTypeForScenario))
                .ForMember(d => d.EVSETypology, opt => opt.MapFrom(o => o.EVSETypology))
                .ForMember(d => d.MaxRechargePower, opt => opt.MapFrom(o => o.MaxRechargePower));
            // Like the wallbox-level converter, this direction is entirely delegated to
            // LocalWallboxAttributeResolver.
            CreateMap<Wallbox, IWallboxAttributeDto>()
                .ConvertUsing<LocalWallboxAttributeResolver>();
            // Reverses the attribute flattening. The stored int is cast back to
            // EVSEOperationgMode, and schedules are parsed only from SchedulesDTO, with null or ""
            // giving null. Live readings such as the Last* values, EVSEState and Active have no
            // column on the entity and are ignored.
            CreateMap<Wallbox, WallboxAttributeDto>()
                .ForMember(d => d.EVSEState, opt => opt.Ignore())
                .ForMember(d => d.LastEnergy, opt => opt.Ignore())
                .ForMember(d => d.LastTime, opt => opt.Ignore())
                .ForMember(d => d.LastPower, opt => opt.Ignore())
                .ForMember(d => d.LastUId, opt => opt.Ignore())
                .ForMember(d => d.LastSessionId, opt => opt.Ignore())
                .ForMember(d => d.LastStatus, opt => opt.Ignore())
                .ForMember(d => d.LastMaxInstallationCurrent, opt => opt.Ignore())
                .ForMember(d => d.Active, opt => opt.Ignore())
                .ForMember(d => d.WallboxName, opt => opt.MapFrom(o => o.WallboxName))
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => o.Updated))
                .ForMember(d => d.WarrantyExpiration, opt => opt.MapFrom(o => o.WarrantyExpiration))
                .ForMember(d => d.ThreePhaseAutoSwitchOn, opt => opt.MapFrom(o => o.ThreePhaseAutoSwitchOn))
                .ForMember(d => d.DryContact, opt => opt.MapFrom(o => o.DryContact))
                .ForMember(d => d.OperationgMode, opt => opt.MapFrom(o => (EVSEOperationgMode)o.OperationgMode))
                .ForMember(d => d.MaxInstallationCurrent, opt => opt.MapFrom(o => o.MaxInstallationCurrent))
                .ForMember(d => d.IsMode2On, opt => opt.MapFrom(o => o.IsMode2On))
                .ForMember(d => d.Schedules, opt => opt.MapFrom((s, d) => string.IsNullOrEmpty(s.SchedulesDTO) ? null : new List<ScheduleDto>().GetSchedule(s.SchedulesDTO)))
                .ForMember(d => d.LastSupplyGridInstantCurrentL1, opt => opt.Ignore())
                .ForMember(d => d.LastSupplyGridInstantCurrentL2, opt => opt.Ignore())
                .ForMember(d => d.LastSupplyGridInstantCurrentL3, opt => opt.Ignore())
                .ForMember(d => d.ConnectivityTypeForScenario, opt => opt.MapFrom(o => o.ConnectivityTypeForScenario))
                .ForMember(d => d.EVSETypology, opt => opt.MapFrom(o => o.EVSETypology))
                .ForMember(d => d.LocalMasterStaticAvailablePower, opt => opt.MapFrom(o => o.LocalMasterStaticAvailablePower))
                .ForMember(d => d.MaxRechargePower, opt => opt.MapFrom(o => o.MaxRechargePower));
            
            //API profile
            CreateMap<RemoteConfigurationAuthorizationContract, RemoteConfigurationAuthorization>();

            // Like the remote configuration contract map above, this one relies only on
            // AutoMapper's same-name member matching.
            CreateMap<EcoAuthorizationContract, EcoAuthorizationDto>();

            // Contract and DTO are mapped both ways by two plain CreateMap calls instead of
            // ReverseMap. Both directions match members by name only.
            CreateMap<SmartTariffSessionRequestDto, SmartTariffSessionRequestContract>();

            CreateMap<SmartTariffSessionRequestContract, SmartTariffSessionRequestDto>();
            

            // These three members are named explicitly. Any other members of
            // ChargerAuthorizationDto still fall back to name matching.
            CreateMap<AuthorizationResponseContract, ChargerAuthorizationDto>()
                .ForMember(d => d.RemoteCommandAuthorization, opt => opt.MapFrom(s => s.RemoteCommandAuthorization))
                .ForMember(d => d.RemoteConfigurationAuthorization, opt => opt.MapFrom(s => s.RemoteConfigurationAuthorization))
                .ForMember(d => d.SessionId, opt => opt.MapFrom(s=>s.SessionId));

            // The contract carries the assigned firmware sizes as strings, and long.Parse converts
            // them. For example, "1048576" becomes 1048576. A null, non-numeric or out-of-range
            // string throws inside the mapping, so the whole DeviceVersion map fails.
            CreateMap<DeviceVersionContract, DeviceVersion>()
                .ForMember(d => d.AssignedEsp32Size, opt => opt.MapFrom(s=>long.Parse(s.AssignedEsp32Size)))
                .ForMember(d => d.AssignedStmSize, opt => opt.MapFrom(s=>long.Parse(s.AssignedStmSize)));

            // Convention-only map: members are matched by name, and no custom rules apply.
            CreateMap<StateofChargeResponseContract, StateOfChargeResponseDto>();
        }
    }
}
