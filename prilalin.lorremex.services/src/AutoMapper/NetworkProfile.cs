/*
 * Configures AutoMapper conversions between network DTOs, the local storage models (Network,
 * NetworkRegistryToUpload) and the API contracts. Most network attributes on the DTO side sit in a
 * nested NetworkAttributeDto, so each map to or from a flat model or contract either lifts fields
 * out of that object or, for NetworkContract, builds a new one. Data typically comes in as a
 * contract, becomes a NetworkDto, and from there becomes a stored Network, an upload record, or an
 * insert or pair request contract. The stats contract map reuses the plain contract map through
 * IncludeBase and then adds the counters and the admin flag. The profile keeps no state of its
 * own; its rules are fixed once the constructor has run.
 */
using System;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper
{
    /// <summary>
    /// Groups the network mappings into one AutoMapper Profile, so adding this profile to a mapper
    /// configuration registers all of them together.
    /// </summary>
    public class NetworkProfile : Profile
    {
        /// <summary>
        /// Each CreateMap call adds one map, and the calls can appear in any order: the IncludeBase
        /// further down names the NetworkContract map declared after it, and AutoMapper resolves
        /// included maps when the configuration is built, not at the point of the call.
        /// </summary>
        public NetworkProfile()
        {
            // Updated is stored as Unix milliseconds, built with new DateTimeOffset(DateTime).
            // That constructor reads the DateTime's Kind: Utc gives offset zero and Local takes
            // the device's local offset; Unspecified is marked as Utc first. For example, 12:00
            // Unspecified is stored as 12:00 UTC on any phone. ReverseMap can only invert plain member paths
            // such as NetworkAttributeDto.City, so Updated is not converted back when mapping
            // Network to NetworkDto. Id and Location are left to the database side.
            // ChargersMaxPower and the eco fields have no column here, so they do not survive a
            // round trip through Network.
            CreateMap<NetworkDto, Network>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Location, opt => opt.Ignore())
                .ForMember(d => d.PhotovoltaicPeakPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.PhotovoltaicPeakPower))
                .ForMember(d => d.DisplayName, opt => opt.MapFrom(o => o.NetworkAttributeDto.DisplayName))
                .ForMember(d => d.Address, opt => opt.MapFrom(o => o.NetworkAttributeDto.Address))
                .ForMember(d => d.City, opt => opt.MapFrom(o => o.NetworkAttributeDto.City))
                .ForMember(d => d.ZipCode, opt => opt.MapFrom(o => o.NetworkAttributeDto.ZipCode))
                .ForMember(d => d.Country, opt => opt.MapFrom(o => o.NetworkAttributeDto.Country))
                .ForMember(d => d.NetworkType, opt => opt.MapFrom(o => o.NetworkAttributeDto.NetworkType))
                .ForMember(d => d.GridIsThreePhase, opt => opt.MapFrom(o => o.NetworkAttributeDto.GridIsThreePhase))
                .ForMember(d => d.SupplyMaxPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.SupplyMaxPower))
                .ForMember(d => d.IsPhotovoltaic, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsPhotovoltaic))
                .ForMember(d => d.IsPhotovoltaicThreephase, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsPhotovoltaicThreePhase))
                .ForMember(d => d.IsAccumulation, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsAccumulation))
                .ForMember(d => d.AccumulationMaxPower, opt => opt.MapFrom(o => o.NetworkAttributeDto.AccumulationMaxPower))
                .ForMember(d => d.Arera, opt => opt.MapFrom(o => o.NetworkAttributeDto.Arera))
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => new DateTimeOffset(o.NetworkAttributeDto.Updated.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(o.NetworkAttributeDto.Updated, DateTimeKind.Utc) : o.NetworkAttributeDto.Updated).ToUnixTimeMilliseconds()))
                .ForMember(d => d.IsDeleted, opt => opt.MapFrom(o => o.NetworkAttributeDto.IsDeleted))
                .ForMember(d => d.SelfConsumptionEnabledOutOfTimeSlot, opt => opt.MapFrom(o => o.NetworkAttributeDto.SelfConsumptionEnabledOutOfTimeSlot))
                .ForMember(d => d.SlaveNumber, opt => opt.MapFrom(o => o.NetworkAttributeDto.SlaveNumber))
                .ForMember(d => d.TimeZone, opt => opt.MapFrom(o => o.NetworkAttributeDto.TimeZone))
                .ForMember(d => d.EnergyCostMulByThousand, opt => opt.MapFrom(o => o.NetworkAttributeDto.EnergyCostMulByThousand))
                .ReverseMap();


            // Copies only Uid and the address and time-zone fields into the upload record. Updated
            // is skipped, so the record keeps whatever Updated value it has or gets afterwards.
            // ReverseMap writes these same fields back into NetworkAttributeDto, following the
            // nested paths given here.
            CreateMap<NetworkDto, NetworkRegistryToUploadDto>()
                .ForMember(d => d.Updated, opt => opt.Ignore())
                .ForMember(d => d.Uid, opt => opt.MapFrom(o => o.Uid))
                .ForMember(d => d.DisplayName, opt => opt.MapFrom(o => o.NetworkAttributeDto.DisplayName))
                .ForMember(d => d.Address, opt => opt.MapFrom(o => o.NetworkAttributeDto.Address))
                .ForMember(d => d.City, opt => opt.MapFrom(o => o.NetworkAttributeDto.City))
                .ForMember(d => d.ZipCode, opt => opt.MapFrom(o => o.NetworkAttributeDto.ZipCode))
                .ForMember(d => d.Country, opt => opt.MapFrom(o => o.NetworkAttributeDto.Country))
                .ForMember(d => d.TimeZone, opt => opt.MapFrom(o => o.NetworkAttributeDto.TimeZone))
                .ReverseMap();

            // Every member except Id is matched by name in both directions. Id is skipped on the
            // way into NetworkRegistryToUpload, so a stored record keeps its own key and a new
            // record gets one from the database side.
            CreateMap<NetworkRegistryToUploadDto, NetworkRegistryToUpload>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ReverseMap();

            // This map ignores almost every Network member. Of the members the first map sets,
            // only Address, City, ZipCode and Country are left to match by name from
            // NetworkAttributeDto. When this map runs onto an existing Network, the ignored
            // members, including the Unix-millisecond Updated value and the Id, keep their current
            // values.
            CreateMap<NetworkAttributeDto, Network>()
                .ForMember(d => d.DisplayName, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Uid, opt => opt.Ignore())
                .ForMember(d => d.Location, opt => opt.Ignore())
                .ForMember(d => d.NetworkType, opt => opt.Ignore())
                .ForMember(d => d.GridIsThreePhase, opt => opt.Ignore())
                .ForMember(d => d.PhotovoltaicPeakPower, opt => opt.Ignore())
                .ForMember(d => d.SupplyMaxPower, opt => opt.Ignore())
                .ForMember(d => d.IsPhotovoltaic, opt => opt.Ignore())
                .ForMember(d => d.IsPhotovoltaicThreephase, opt => opt.Ignore())
                .ForMember(d => d.IsAccumulation, opt => opt.Ignore())
                .ForMember(d => d.AccumulationMaxPower, opt => opt.Ignore())
                .ForMember(d => d.Arera, opt => opt.Ignore())
                .ForMember(d => d.Updated, opt => opt.Ignore())
                .ForMember(d => d.IsDeleted, opt => opt.Ignore())
                .ForMember(d => d.SelfConsumptionEnabledOutOfTimeSlot, opt => opt.Ignore())
                .ForMember(d => d.SlaveNumber, opt => opt.Ignore())
                .ForMember(d => d.TimeZone, opt => opt.Ignore())
                .ForMember(d => d.EnergyCostMulByThousand, opt => opt.Ignore());

            // Fills the three management flags with fixed values: visible, not admin, not pending
            // maintenance. All other members match by name, so a local NetworkDto becomes a
            // visible entry with no admin rights.
            CreateMap<NetworkDto, NetworkWithManagementDto>()
                .ForMember(dest => dest.IsVisible, opt => opt.MapFrom(src => true))
                .ForMember(dest => dest.IamAdmin, opt => opt.MapFrom(src => false))
                .ForMember(dest => dest.IsPendingMaintenance, opt => opt.MapFrom(src => false));

            // IncludeBase brings in the member rules of the NetworkContract to NetworkDto map, so
            // NetworkAttributeDto is built here in the same way. The rules set directly on this
            // map take precedence over the inherited ones, so NetworkCountersDto, ignored in the
            // base, is filled from the stats counts. For example, NumEvsesInNetwork 3,
            // NumRfidsInNetwork 5 and NumUsersInNetwork 2 give DeviceCount 3, RfidCount 5 and
            // UserCount 2. IsPendingMaintenance is not mapped and keeps the destination's value.
            CreateMap<UserNetworkWithStatsContract, NetworkWithManagementDto>()
                .IncludeBase<NetworkContract, NetworkDto>()
                .ForMember(dest => dest.IamAdmin, opt => opt.MapFrom(src => src.IsAdmin))
                .ForMember(dest => dest.IsVisible, opt => opt.MapFrom(src => true))
                .ForMember(dest => dest.IsPendingMaintenance, opt => opt.Ignore())
                .ForMember(dest => dest.NetworkCountersDto, opt => opt.MapFrom(src => new NetworkCountersDto
                {
                    DeviceCount = src.NumEvsesInNetwork,
                    RfidCount = src.NumRfidsInNetwork,
                    UserCount = src.NumUsersInNetwork
                }));

            // Each mapping builds a new NetworkAttributeDto, with the contract's Name becoming
            // DisplayName. Updated is copied unchanged, so the DateTime Kind it carries decides
            // how the NetworkDto to Network map later converts it. A null TimeZone becomes an
            // empty string, so code downstream gets "" rather than null; for example, a contract
            // with TimeZone null gives a NetworkAttributeDto.TimeZone of "". NetworkDto members
            // not named here match by name.
            CreateMap<NetworkContract, NetworkDto>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.Uid, opt => opt.MapFrom(src => src.Uid))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description))
                // Crea un oggetto NetworkAttributeDto a partire dai campi di NetworkContract
                .ForMember(dest => dest.NetworkAttributeDto, opt => opt.MapFrom(src => new NetworkAttributeDto
                {
                    DisplayName = src.Name,
                    Address = src.Address,
                    City = src.City,
                    ZipCode = src.ZipCode,
                    Country = src.Country,
                    NetworkType = src.NetworkType,
                    GridIsThreePhase = src.GridIsThreePhase,
                    SupplyMaxPower = src.SupplyMaxPower,
                    ChargersMaxPower = src.ChargersMaxPower,
                    IsPhotovoltaic = src.IsPhotovoltaic,
                    IsPhotovoltaicThreePhase = src.IsPhotovoltaicThreePhase,
                    IsAccumulation = src.IsAccumulation,
                    PhotovoltaicPeakPower = src.PhotovoltaicPeakPower,
                    AccumulationMaxPower = src.AccumulationMaxPower,
                    Arera = src.Arera,
                    Updated = src.Updated,
                    IsDeleted = src.IsDeleted,
                    SlaveNumber = src.SlaveNumber,
                    TimeZone = src.TimeZone ?? "",

                    EcoModeType = src.EcoModeType,
                    EcoModeEnabled = src.EcoModeEnabled,
                    EcoSchedule = src.EcoSchedule,
                    SmartTariffEnabled = src.SmartTariffEnabled,
                    SelfConsumptionEnabledOutOfTimeSlot = src.SelfConsumptionEnabledOutOfTimeSlot,
                    EnergyCostMulByThousand = src.EnergyCostMulByThousand
                }))

                // Non esistono nel contract => Ignora
                .ForMember(dest => dest.NetworkCountersDto, opt => opt.Ignore());

            // Map da NetworkDto (con NetworkAttributeDto) a PairNetworkContract
            CreateMap<NetworkDto, PairNetworkContract>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.Uid, opt => opt.MapFrom(src => src.Uid))
                .ForMember(dest => dest.NetworkType, opt => opt.MapFrom(src => src.NetworkAttributeDto.NetworkType))
                .ForMember(dest => dest.GridIsThreePhase, opt => opt.MapFrom(src => src.NetworkAttributeDto.GridIsThreePhase))
                .ForMember(dest => dest.SupplyMaxPower, opt => opt.MapFrom(src => src.NetworkAttributeDto.SupplyMaxPower))
                .ForMember(dest => dest.ChargersMaxPower, opt => opt.MapFrom(src => src.NetworkAttributeDto.ChargersMaxPower))
                .ForMember(dest => dest.IsPhotovoltaic, opt => opt.MapFrom(src => src.NetworkAttributeDto.IsPhotovoltaic))
                .ForMember(dest => dest.IsPhotovoltaicThreePhase, opt => opt.MapFrom(src => src.NetworkAttributeDto.IsPhotovoltaicThreePhase))
                .ForMember(dest => dest.IsAccumulation, opt => opt.MapFrom(src => src.NetworkAttributeDto.IsAccumulation))
                .ForMember(dest => dest.AccumulationMaxPower, opt => opt.MapFrom(src => src.NetworkAttributeDto.AccumulationMaxPower))
                .ForMember(dest => dest.Arera, opt => opt.MapFrom(src => src.NetworkAttributeDto.Arera))
                .ForMember(dest => dest.SlaveNumber, opt => opt.MapFrom(src => src.NetworkAttributeDto.SlaveNumber));

            // Lifts the registry and grid fields out of NetworkAttributeDto, with DisplayName
            // becoming Name. AdminUser is not touched by mapping, so any value it needs has to be
            // assigned on the contract after Map returns.
            CreateMap<NetworkDto, InsertNetworkRequestContract>()
                .ForMember(dest => dest.AdminUser, opt => opt.Ignore())
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.NetworkAttributeDto.DisplayName))
                .ForMember(dest => dest.Address, opt => opt.MapFrom(src => src.NetworkAttributeDto.Address))
                .ForMember(dest => dest.City, opt => opt.MapFrom(src => src.NetworkAttributeDto.City))
                .ForMember(dest => dest.ZipCode, opt => opt.MapFrom(src => src.NetworkAttributeDto.ZipCode))
                .ForMember(dest => dest.Country, opt => opt.MapFrom(src => src.NetworkAttributeDto.Country))
                .ForMember(dest => dest.GridIsThreePhase, opt => opt.MapFrom(src => src.NetworkAttributeDto.GridIsThreePhase))
                .ForMember(dest => dest.SupplyMaxPower, opt => opt.MapFrom(src => src.NetworkAttributeDto.SupplyMaxPower))
                .ForMember(dest => dest.ChargersMaxPower, opt => opt.MapFrom(src => src.NetworkAttributeDto.ChargersMaxPower))
                .ForMember(dest => dest.IsPhotovoltaic, opt => opt.MapFrom(src => src.NetworkAttributeDto.IsPhotovoltaic))
                .ForMember(dest => dest.IsPhotovoltaicThreePhase, opt => opt.MapFrom(src => src.NetworkAttributeDto.IsPhotovoltaicThreePhase))
                .ForMember(dest => dest.TimeZone, opt => opt.MapFrom(src => src.NetworkAttributeDto.TimeZone))
                .ForMember(dest => dest.Arera, opt => opt.MapFrom(src => src.NetworkAttributeDto.Arera));
            // Maps schedule members by name in both directions. The EcoSchedule assignment inside
            // the NetworkContract map is a plain property copy in a lambda and does not go through
            // this map. This map applies only where AutoMapper itself converts one schedule type
            // to the other.
            CreateMap<EcoScheduleDto, EcoScheduleContract>().ReverseMap();
        }
    }
}
