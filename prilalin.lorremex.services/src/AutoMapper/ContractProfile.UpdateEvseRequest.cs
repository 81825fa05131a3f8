/*
 * Registers AutoMapper maps that turn wallbox and urban device DTOs into the update request
 * contract, and that convert urban DTOs to and from favorite-EVSE DTOs. The maps exist only once
 * the private method below runs inside the profile, because each CreateMap call registers its
 * configuration on this profile instance. The WallboxDto map lifts values out of the nested
 * WallboxAttribute onto the flat request fields. The UrbanDto request map inherits those rules and
 * changes only how the socket list is built.
 */
using AutoMapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;

namespace prilalin.lorremex.services.AutoMapper
{
    public partial class ContractProfile : Profile
    {
        /// <summary>
        /// Returns nothing. Its whole effect is the three maps it adds to the profile, so a map
        /// added here is picked up without any other change in this method.
        /// </summary>
        private void UpdateEvseRequestContract()
        {
            // Apart from SerialNumber, every field is read from s.WallboxAttribute, so renaming an
            // attribute property means changing the matching line here. In this base map a wallbox
            // always becomes exactly one socket entry. It reuses the wallbox's own serial number
            // and takes the OcppId from the attributes. For example, a wallbox with serial "A1"
            // and attribute OcppId "X" yields Sockets = [{ SerialNumber = "A1", OcppId = "X" }].
            // The urban map below replaces this single-entry list with one entry per real socket.
            CreateMap<WallboxDto, UpdateEvseRequestContract>()
                .ForMember(x => x.SerialNumber, opt => opt.MapFrom(s => s.SerialNumber))
                .ForMember(x => x.EvseName, opt => opt.MapFrom(s => s.WallboxAttribute.WallboxName))
                .ForMember(x => x.Autostart, opt => opt.MapFrom(s => s.WallboxAttribute.Autostart))
                .ForMember(x => x.Photovoltaic, opt => opt.MapFrom(s => s.WallboxAttribute.Photovoltaic))
                .ForMember(x => x.SupplyGrid3F, opt => opt.MapFrom(s => s.WallboxAttribute.SupplyGrid3F))
                .ForMember(x => x.SupplyGridMaxPower, opt => opt.MapFrom(s => s.WallboxAttribute.SupplyGridMaxPower))
                .ForMember(x => x.ESP32, opt => opt.MapFrom(s => s.WallboxAttribute.ESP32))
                .ForMember(x => x.StmVersion, opt => opt.MapFrom(s => s.WallboxAttribute.StmVersion))
                .ForMember(x => x.SCCLimit, opt => opt.MapFrom(s => s.WallboxAttribute.SCCLimit))
                .ForMember(x => x.WifiEnabled, opt => opt.MapFrom(s => s.WallboxAttribute.WifiEnabled))
                .ForMember(x => x.WifiSSID, opt => opt.MapFrom(s => s.WallboxAttribute.WifiSSID))
                .ForMember(x => x.Schedules, opt => opt.MapFrom(s => s.WallboxAttribute.Schedules))
                .ForMember(x => x.Scheduling, opt => opt.MapFrom(s => s.WallboxAttribute.Scheduling))
                .ForMember(x => x.IsOcppMode, opt => opt.MapFrom(s => s.WallboxAttribute.IsOcppMode))
                .ForMember(x => x.OcppServer, opt => opt.MapFrom(s => s.WallboxAttribute.OcppServer))
                .ForMember(x => x.CanBeAutomaticallyUpdate, opt => opt.MapFrom(s => s.WallboxAttribute.CanBeAutomaticallyUpdate))
                .ForMember(x => x.OperationgMode, opt => opt.MapFrom(s => s.WallboxAttribute.OperationgMode))
                .ForMember(x => x.IsMode2On, opt => opt.MapFrom(s => s.WallboxAttribute.IsMode2On))
                .ForMember(x => x.SlaveId, opt => opt.MapFrom(s => s.WallboxAttribute.SlaveId))
                .ForMember(x => x.AcPhaseLineId1, opt => opt.MapFrom(s => s.WallboxAttribute.AcPhaseLineId1))
                .ForMember(x => x.AcPhaseLineId2, opt => opt.MapFrom(s => s.WallboxAttribute.AcPhaseLineId2))
                .ForMember(x => x.AcPhaseLineId3, opt => opt.MapFrom(s => s.WallboxAttribute.AcPhaseLineId3))
                .ForMember(x => x.GridMaxCurrentL1, opt => opt.MapFrom(s => s.WallboxAttribute.GridMaxCurrentL1))
                .ForMember(x => x.GridMaxCurrentL2, opt => opt.MapFrom(s => s.WallboxAttribute.GridMaxCurrentL2))
                .ForMember(x => x.GridMaxCurrentL3, opt => opt.MapFrom(s => s.WallboxAttribute.GridMaxCurrentL3))
                .ForMember(x => x.WarrantyExpiration, opt => opt.MapFrom(s => s.WallboxAttribute.WarrantyExpiration))
                .ForMember(x => x.EcoModeEnabled, opt => opt.MapFrom(s => s.WallboxAttribute.EcoModeEnabled))
                .ForMember(x => x.ThreePhaseAutoSwitchOn, opt => opt.MapFrom(s => s.WallboxAttribute.ThreePhaseAutoSwitchOn))
                .ForMember(x => x.DryContact, opt => opt.MapFrom(s => s.WallboxAttribute.DryContact))
                .ForMember(x => x.SupplyGridCurrentExtendedRangeSensorOn, opt => opt.MapFrom(s => s.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn))
                .ForMember(x => x.IsDynamicLoadManagementOn, opt => opt.MapFrom(s => s.WallboxAttribute.IsDynamicLoadManagementOn))
                .ForMember(x => x.ConnectivityTypeForScenario, opt => opt.MapFrom(s => s.WallboxAttribute.ConnectivityTypeForScenario))
                .ForMember(x => x.Arera, opt => opt.MapFrom(s => s.WallboxAttribute.Arera))
                .ForMember(x => x.Dpm, opt => opt.MapFrom(s => s.WallboxAttribute.Dpm))
              .ForMember(x => x.Sockets, opt => opt.MapFrom(s => new List<UpdateSocketRequestContract>
              {
                  new() { SerialNumber = s.SerialNumber, OcppId = s.WallboxAttribute.OcppId }
              }));

            // The left and right state and charge-session members, IsMasterSlaveManaged and
            // IsFavorite are ignored, so a converted FavoriteEvseDto leaves them at their default
            // values until the caller fills them in. Sockets is copied from the UrbanDto's own
            // list, so each source socket maps to one entry. ReverseMap also registers the
            // FavoriteEvseDto-to-UrbanDto direction, which matches members by name.
            CreateMap<UrbanDto, FavoriteEvseDto>()
              .ForMember(x => x.EvseStateVerboseDtoLeft, opt => opt.Ignore())
              .ForMember(x => x.EvseStateVerboseDtoRight, opt => opt.Ignore())
              .ForMember(x => x.ChargeSessionDtoLeft, opt => opt.Ignore())
              .ForMember(x => x.ChargeSessionDtoRight, opt => opt.Ignore())
              .ForMember(x => x.IsMasterSlaveManaged, opt => opt.Ignore())
              .ForMember(x => x.IsFavorite, opt => opt.Ignore())
              .ForMember(x => x.Sockets, opt => opt.MapFrom(o => o.Sockets))
              .ReverseMap();

            // UrbanDto inherits every WallboxDto-to-request rule through IncludeBase, so a rule
            // added to the base map also applies here. Only Sockets is replaced: it is read from
            // UrbanDto's own Sockets, one entry per socket.
            CreateMap<UrbanDto, UpdateEvseRequestContract>()
                .IncludeBase<WallboxDto, UpdateEvseRequestContract>()
                .ForMember(x => x.Sockets, opt => opt.MapFrom(s =>
                    s.Sockets.Select(x => new UpdateSocketRequestContract { SerialNumber = x.SerialNumber, OcppId = x.OcppId })));
        }
    }
}
