/*
 * Defines the AutoMapper profile that converts between back-end contracts, app DTOs and local
 * models; AutoMapperConfig.BuildMapper picks it up by scanning this assembly. The constructor
 * registers each map in turn and then calls UpdateEvseRequestContract, in another part of this
 * partial class, for the update-request maps. Incoming device data is flat and is nested into a
 * WallboxAttributeDto, while outgoing wallbox, user and network requests are flattened from nested
 * attribute objects. AutoMapper finds nested maps by source and destination type, so several maps
 * here also act as building blocks for others, such as the popup maps used by the app
 * configuration map.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.common.Responses;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using AutoMapper;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace prilalin.lorremex.services.AutoMapper;

public partial class ContractProfile: Profile
{
    /// <summary>
    /// Registers every map between back-end contracts and app models. AutoMapper checks the
    /// configuration against destination members, so each destination property with no source must
    /// be mapped or ignored here, or validation fails.
    /// </summary>
    public ContractProfile()
    {
        // Role is produced by a cast rather than by name matching, and IsLastAdmin and Network
        // stay at their defaults on every mapped member. User is filled by MapUser below.
        CreateMap<MemberContract, MemberDto>()
            .ForMember(d => d.IsLastAdmin, opt => opt.Ignore())
            .ForMember(d => d.Network, opt => opt.Ignore())
            .ForMember(d => d.Role, opt => opt.MapFrom(o => (MemberRole)o.Role))
            .ForMember(d => d.User, MapUser);

        // Id, SerialNumber, WallboxType and DeviceProfileId are copied directly. The ignored
        // members (Puk, Wi-Fi password, both wizard flags, manual Wi-Fi entry, production date,
        // firmware, tokens and pending update) stay at their defaults, so a wallbox built from
        // back-end data lacks them until other code sets them. WallboxAttribute is mapped from the
        // whole contract, which hands the same flat object to the attribute maps that follow.
        CreateMap<DeviceContract, WallboxDto>()
            .ForMember(d => d.Id, opt => opt.MapFrom(o => o.Id))
            .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
            .ForMember(d => d.WallboxType, opt => opt.MapFrom(o => o.WallboxType))
            .ForMember(d => d.PendingUpdate, opt => opt.Ignore())
            .ForMember(d => d.Puk, opt => opt.Ignore())
            .ForMember(d => d.WifiPassword, opt => opt.Ignore())
            .ForMember(d => d.WizardIsInEditMode, opt => opt.Ignore())
            .ForMember(d => d.WizardCompleted, opt => opt.Ignore())
            .ForMember(d => d.ManualInsertWifiCredential, opt => opt.Ignore())
            .ForMember(d => d.ProductionDate, opt => opt.Ignore())
            .ForMember(d => d.WallboxFirmware, opt => opt.Ignore())
            .ForMember(d => d.DeviceProfileId, opt => opt.MapFrom(o => o.DeviceProfileId))
            .ForMember(d => d.ThingsBoardTokens, opt => opt.Ignore())
            .ForMember(d => d.WallboxAttribute, opt => opt.MapFrom(o => o));
        // The contract carries the attribute fields under their own names, all but the two below.
        CreateMap<DeviceContract, IWallboxAttributeDto>().As<WallboxAttributeDto>();
        // The As call on the interface map above makes a request for an IWallboxAttributeDto build
        // this concrete type through this map. ConnectivityTypeForScenario and EVSETypology
        // therefore stay at their defaults on every attribute read from a device contract; the
        // pairing and update maps send ConnectivityTypeForScenario from WallboxAttribute, so a
        // wallbox passed on unchanged carries that default.
        CreateMap<DeviceContract, WallboxAttributeDto>()
            .ForMember(d => d.ConnectivityTypeForScenario, opt => opt.Ignore())
            .ForMember(d => d.EVSETypology, opt => opt.Ignore());

        // Registration copies settings out of the nested WallboxAttribute. A wallbox with no
        // attribute object sends these fields at their defaults.
        CreateMap<IWallboxDto, RegisterDeviceContract>()
            .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
            .ForMember(d => d.DeviceProfileId, opt => opt.MapFrom(o => o.DeviceProfileId))
            .ForMember(d => d.WallboxName, opt => opt.MapFrom(o => o.WallboxAttribute.WallboxName))
            .ForMember(d => d.Arera, opt => opt.MapFrom(o => o.WallboxAttribute.Arera))
            .ForMember(d => d.Autostart, opt => opt.MapFrom(o => o.WallboxAttribute.Autostart))
            .ForMember(d => d.Photovoltaic, opt => opt.MapFrom(o => o.WallboxAttribute.Photovoltaic))
            .ForMember(d => d.SupplyGrid3F, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGrid3F))
            .ForMember(d => d.SupplyGridMaxPower, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridMaxPower))
            .ForMember(d => d.Dpm, opt => opt.MapFrom(o => o.WallboxAttribute.Dpm))
            .ForMember(d => d.SCCLimit, opt => opt.MapFrom(o => o.WallboxAttribute.SCCLimit))
            .ForMember(d => d.EVSEIsThreePhase, opt => opt.MapFrom(o => o.WallboxAttribute.EVSEIsThreePhase))
            .ForMember(d => d.Schedules, opt => opt.MapFrom(o => o.WallboxAttribute.Schedules))
            .ForMember(d => d.WifiEnabled, opt => opt.MapFrom(o => o.WallboxAttribute.WifiEnabled))
            .ForMember(d => d.WifiSSID, opt => opt.MapFrom(o => o.WallboxAttribute.WifiSSID))
            .ForMember(d => d.ManagementOption, opt => opt.MapFrom(o => o.WallboxAttribute.ManagementOption))
            .ForMember(d => d.Scheduling, opt => opt.MapFrom(o => o.WallboxAttribute.Scheduling))
            .ForMember(d => d.WiringTypeIsThreePhase, opt => opt.MapFrom(o => o.WallboxAttribute.WiringTypeIsThreePhase))
            .ForMember(d => d.IsOcppMode, opt => opt.MapFrom(o => o.WallboxAttribute.IsOcppMode))
            .ForMember(d => d.OcppServer, opt => opt.MapFrom(o => o.WallboxAttribute.OcppServer))
            .ForMember(d => d.OcppId, opt => opt.MapFrom(o => o.WallboxAttribute.OcppId))
            .ForMember(d => d.Autoupdate, opt => opt.MapFrom(o => o.WallboxAttribute.Autoupdate))
            .ForMember(d => d.EVSEState, opt => opt.MapFrom(o => o.WallboxAttribute.EVSEState))
            .ForMember(d => d.OperationgMode, opt => opt.MapFrom(o => o.WallboxAttribute.OperationgMode))
            .ForMember(d => d.MaxInstallationCurrent, opt => opt.MapFrom(o => o.WallboxAttribute.MaxInstallationCurrent))
            .ForMember(d => d.IsMode2On, opt => opt.MapFrom(o => o.WallboxAttribute.IsMode2On))
            .ForMember(d => d.SlaveId, opt => opt.MapFrom(o => o.WallboxAttribute.SlaveId))
            .ForMember(d => d.Active, opt => opt.MapFrom(o => o.WallboxAttribute.Active))
            .ForMember(d => d.AcPhaseLineId1, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId1))
            .ForMember(d => d.AcPhaseLineId2, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId2))
            .ForMember(d => d.AcPhaseLineId3, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId3))
            .ForMember(d => d.GridMaxCurrentL1, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL1))
            .ForMember(d => d.GridMaxCurrentL2, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL2))
            .ForMember(d => d.GridMaxCurrentL3, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL3))
            .ForMember(d => d.CanBeAutomaticallyUpdate, opt => opt.MapFrom(o => o.WallboxAttribute.CanBeAutomaticallyUpdate));

        // Pairing sends a different set from registration: it adds firmware versions and
        // load-management fields, and it leaves out schedules, OCPP, autoupdate and activation.
        CreateMap<IWallboxDto, PairEvseContract>()
            .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
            .ForMember(d => d.WallboxName, opt => opt.MapFrom(o => o.WallboxAttribute.WallboxName))
            .ForMember(d => d.Arera, opt => opt.MapFrom(o => o.WallboxAttribute.Arera))
            .ForMember(d => d.Autostart, opt => opt.MapFrom(o => o.WallboxAttribute.Autostart))
            .ForMember(d => d.Photovoltaic, opt => opt.MapFrom(o => o.WallboxAttribute.Photovoltaic))
            .ForMember(d => d.SupplyGrid3F, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGrid3F))
            .ForMember(d => d.SupplyGridMaxPower, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridMaxPower))
            .ForMember(d => d.Dpm, opt => opt.MapFrom(o => o.WallboxAttribute.Dpm))
            .ForMember(d => d.SCCLimit, opt => opt.MapFrom(o => o.WallboxAttribute.SCCLimit))
            .ForMember(d => d.EVSEIsThreePhase, opt => opt.MapFrom(o => o.WallboxAttribute.EVSEIsThreePhase))
            .ForMember(d => d.WifiEnabled, opt => opt.MapFrom(o => o.WallboxAttribute.WifiEnabled))
            .ForMember(d => d.WifiSSID, opt => opt.MapFrom(o => o.WallboxAttribute.WifiSSID))
            .ForMember(d => d.OperationgMode, opt => opt.MapFrom(o => o.WallboxAttribute.OperationgMode))
            .ForMember(d => d.IsMode2On, opt => opt.MapFrom(o => o.WallboxAttribute.IsMode2On))
            .ForMember(d => d.SlaveId, opt => opt.MapFrom(o => o.WallboxAttribute.SlaveId))
            .ForMember(d => d.AcPhaseLineId1, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId1))
            .ForMember(d => d.AcPhaseLineId2, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId2))
            .ForMember(d => d.AcPhaseLineId3, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId3))
            .ForMember(d => d.GridMaxCurrentL1, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL1))
            .ForMember(d => d.GridMaxCurrentL2, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL2))
            .ForMember(d => d.GridMaxCurrentL3, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL3))
            .ForMember(d => d.ESP32, opt => opt.MapFrom(o => o.WallboxAttribute.ESP32))
            .ForMember(d => d.StmVersion, opt => opt.MapFrom(o => o.WallboxAttribute.StmVersion))
            .ForMember(d => d.SupplyGridCurrentExtendedRangeSensorOn, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn))
            .ForMember(d => d.IsDynamicLoadManagementOn, opt => opt.MapFrom(o => o.WallboxAttribute.IsDynamicLoadManagementOn))
            .ForMember(d => d.LocalMasterStaticAvailablePower, opt => opt.MapFrom(o => o.WallboxAttribute.LocalMasterStaticAvailablePower))
            .ForMember(d => d.ConnectivityTypeForScenario, opt => opt.MapFrom(o => o.WallboxAttribute.ConnectivityTypeForScenario));

        // Type is ignored and stays at its default; the other four members are copied under their
        // own names.
        CreateMap<RFIDResponseContract, RfidDto>()
            .ForMember(d =>d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
            .ForMember(d =>d.Name, opt => opt.MapFrom(o => o.Name))
            .ForMember(d =>d.CreateUser, opt => opt.MapFrom(o => o.CreateUser))
            .ForMember(d =>d.AssociatedUser, opt => opt.MapFrom(o => o.AssociatedUser))
            .ForMember(d =>d.Type, opt => opt.Ignore());

        // ReverseMap also registers the app-to-contract direction, so the same member names must
        // match both ways.
        CreateMap<SmartTariffSessionContract, SmartTariffSessionDto>().ReverseMap();

        // MemberList.Source validates that every source member is used, not every destination
        // member, so destination properties without a source stay unset without an Ignore.
        CreateMap<ChargesTransactionContract, ChargesTransactionDto>(MemberList.Source)
            .ForMember(x => x.StartTs, opt => opt.MapFrom(s=> s.SessionId))
            .ForMember(x => x.EndTs, opt => opt.MapFrom(s => s.SessionEnd));

        // ReverseMap registers the contract-from-DTO direction as well. That reverse map is not
        // checked for unmapped members, so a member present only on the contract side is left
        // unset there without a validation error.
        CreateMap<EcoScheduleInfoContract, EcoScheduleInfoDto>().ReverseMap();

        // Three members read differently named sources: EVSESuspensionReason from
        // EvseSuspensionReason, EVSESystemError from EvseSystemError and ChargeSessionDto from
        // ChargeSession. WifiState is ignored and stays at its default; the remaining members are
        // copied under the same names, and nested values go through the maps registered for their
        // types.
        CreateMap<SocketRemoteInfoContract, SocketRemoteInfoDto>()
            .ForMember(d => d.EvseState, opt => opt.MapFrom(s => s.EvseState))
            .ForMember(d => d.EVSESuspensionReason, opt => opt.MapFrom(s => s.EvseSuspensionReason))
            .ForMember(d => d.EVSESystemError, opt => opt.MapFrom(s => s.EvseSystemError))
            .ForMember(d => d.ChargeSessionDto, opt => opt.MapFrom(s => s.ChargeSession))
            .ForMember(d => d.SmartTariffBatteryInfo, opt => opt.MapFrom(s => s.SmartTariffBatteryInfo))
            .ForMember(d => d.IsScheduledPaused, opt => opt.MapFrom(s => s.IsScheduledPaused))
            .ForMember(d => d.IsSmartTariffPaused, opt => opt.MapFrom(s=> s.IsSmartTariffPaused))
            .ForMember(d => d.NextScheduleInfo, opt => opt.MapFrom(s => s.NextScheduleInfo))
            .ForMember(d => d.Active, opt => opt.MapFrom(s => s.Active))
            .ForMember(d => d.IsPaused, opt => opt.MapFrom(s => s.IsPaused))
            .ForMember(d => d.EvseIsThreePhase, opt => opt.MapFrom(s => s.EvseIsThreePhase))
            .ForMember(d => d.WifiState, opt => opt.Ignore());
        
        // Matches members by name only; a destination member with no same-named source fails the
        // configuration check.
        CreateMap<WallBoxCredentialsContract, WallBoxCredentialsDto>();

        // Matched by name, like the credentials map above.
        CreateMap<CountryContract, CountryDto>();

        // Matched by name; a nested TimeZoneContract value in the response is converted with the
        // map on the next line.
        CreateMap<TimeZoneResponseContract, TimeZoneResponseDto>();
        CreateMap<TimeZoneContract, TimeZoneDto>();

        // Key, both validity timestamps and Recurrent are mapped explicitly; any other
        // PopupInfoTiming member is matched by name.
        CreateMap<PopupInfoTimingContract, PopupInfoTiming>()
            .ForMember(d=>d.Key, opt => opt.MapFrom(s=>s.Key))
            .ForMember(d=>d.ValidFromTimestamp, opt => opt.MapFrom(s=>s.ValidFromTimestamp))
            .ForMember(d=>d.ValidToTimestamp, opt => opt.MapFrom(s=>s.ValidToTimestamp))
            .ForMember(d=>d.Recurrent, opt => opt.MapFrom(s=>s.Recurrent));

        // Body, Culture, Header and Image are copied one to one. AutoMapper reuses this map for
        // any PopupDetailContract it meets inside another map.
        CreateMap<PopupDetailContract, PopupInfo>()
            .ForMember(d=> d.Body, opt => opt.MapFrom(s=> s.Body))
            .ForMember(d=>d.Culture, opt => opt.MapFrom(s=>s.Culture))
            .ForMember(d=>d.Header, opt => opt.MapFrom(s=> s.Header))
            .ForMember(d=>d.Image, opt => opt.MapFrom(s=> s.Image));

        // Infos and Timing are nested values, so AutoMapper converts them with the maps registered
        // for their types; a collection is converted element by element into a new destination
        // collection.
        CreateMap<PopupInfoContract, PopupInfoDto>()
            .ForMember(d=> d.Infos, opt => opt.MapFrom(s=>s.Infos))
            .ForMember(d=>d.Timing, opt => opt.MapFrom(s=>s.Timing));

        // PopupInfo goes through the PopupInfoContract map above; members not named here are
        // matched by name.
        CreateMap<AppConfigurationContract, AppConfigurationDto>()
            .ForMember(d => d.AppVersion, opt => opt.MapFrom(s => s.AppVersion))
            .ForMember(d => d.PopupInfo, opt => opt.MapFrom(s => s.PopupInfo));

        // This map and the OTA maps on the next lines all match members by name.
        CreateMap<OtaLiteContract, OtaDto>();
        // ReverseMap also lets an OTAResponse be turned back into an OtaDetailContract.
        CreateMap<OtaDetailContract, OTAResponse>().ReverseMap();
        // Nested command and parameter values inside this contract are converted with the two maps
        // on the next lines when their types match.
        CreateMap<CommandsCompatibilityContract, CommandsCompatibilityDto>();
        CreateMap<CommandCompatibilityContract, CommandCompatibilityDto>();
        CreateMap<ParameterCompatibilityContract, ParameterCompatibilityDto>();
        CreateMap<OtaVersionContract, OtaVersionDto>();
        // Nested compatibility or version values inside the configuration are converted with
        // whichever of the maps above matches their types.
        CreateMap<OtaConfigurationContract, OtaConfigurationDto>();
        
        // The cast makes AutoMapper use its map for EvseContract when building Wallbox.
        // OperatingMode reads OperationMode and IsAdmin reads IsNetworkAdmin, names that name
        // matching would not pair on their own; Network is converted with the map registered for
        // its type.
        CreateMap<EvseWithNetworkContract, FavoritesDto>()
            .ForMember(d =>d.Network, opt => opt.MapFrom( o => o.Network))
            .ForMember(d =>d.Wallbox, opt => opt.MapFrom(s => (EvseContract)s))
            .ForMember(d =>d.OperatingMode, opt => opt.MapFrom(s => s.OperationMode))
            .ForMember(d =>d.IsAdmin, opt => opt.MapFrom(s => s.IsNetworkAdmin));

        // EntityId becomes the request Id. Other members are matched by name.
        CreateMap<User, UpdateUserRequestContract>()
            .ForMember(x => x.Id, opt=> opt.MapFrom( s => s.EntityId));

        // Every field comes from the nested UserAttribute, so a UserDto without attributes sends
        // these fields at their defaults.
        CreateMap<UserDto, UpdateUserRequestContract>()
            .ForMember(x => x.IdentityId, opt => opt.MapFrom( s=> s.UserAttribute.IdentityId))
            .ForMember(x => x.Name, opt => opt.MapFrom( s=> s.UserAttribute.Name))
            .ForMember(x => x.Surname, opt => opt.MapFrom( s=> s.UserAttribute.Surname))
            .ForMember(x => x.Address, opt => opt.MapFrom( s=> s.UserAttribute.Address))
            .ForMember(x => x.Cap, opt => opt.MapFrom( s=> s.UserAttribute.Cap))
            .ForMember(x => x.City, opt => opt.MapFrom( s=> s.UserAttribute.City))
            .ForMember(x => x.Province, opt => opt.MapFrom( s=> s.UserAttribute.Province))
            .ForMember(x => x.Telefono, opt => opt.MapFrom( s=> s.UserAttribute.Telefono))
            .ForMember(x => x.Language, opt => opt.MapFrom( s => s.UserAttribute.Language))
            .ForMember(x => x.Country, opt => opt.MapFrom( s=> s.UserAttribute.Country))
            .ForMember(x => x.PrivacyAccepted, opt => opt.MapFrom( s=> s.UserAttribute.PrivacyAccepted))
            .ForMember(x => x.MarketingAccepted, opt => opt.MapFrom( s=> s.UserAttribute.MarketingAccepted))
            .ForMember(x => x.AppName, opt => opt.MapFrom( s=> s.UserAttribute.AppName))
            .ForMember(x => x.UserType, opt => opt.MapFrom( s=> s.UserAttribute.UserType))
            .ForMember(x => x.VatNumber, opt => opt.MapFrom( s=> s.UserAttribute.UserType == UserTypeDto.Privato ? null : s.UserAttribute.VatNumber ));

        // NetworkId is read from NetworkUid; CreateDate and UserEmail are copied under the same
        // names.
        CreateMap<NetworkInMaintenanceContract,NetworkMaintenanceDto>()
            .ForMember(d => d.CreateDate, opt => opt.MapFrom(s => s.CreateDate))
            .ForMember(d => d.NetworkId, opt => opt.MapFrom(s => s.NetworkUid))
            .ForMember(d => d.UserEmail, opt => opt.MapFrom(s=> s.UserEmail));

        // The whole update request is filled from NetworkAttributeDto. Fields missing there go out
        // at their defaults.
        CreateMap<NetworkDto, UpdateNetworkRequestContract>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom( s => s.NetworkAttributeDto.DisplayName))
            .ForMember(x => x.Address, opt => opt.MapFrom( s => s.NetworkAttributeDto.Address))
            .ForMember(x => x.City, opt => opt.MapFrom( s => s.NetworkAttributeDto.City))
            .ForMember(x => x.ZipCode, opt => opt.MapFrom( s => s.NetworkAttributeDto.ZipCode))
            .ForMember(x => x.Country, opt => opt.MapFrom( s => s.NetworkAttributeDto.Country))
            .ForMember(x => x.NetworkType, opt => opt.MapFrom( s=> s.NetworkAttributeDto.NetworkType))
            .ForMember(x => x.GridIsThreePhase, opt => opt.MapFrom( s=> s.NetworkAttributeDto.GridIsThreePhase))
            .ForMember(x => x.SupplyMaxPower, opt => opt.MapFrom( s=> s.NetworkAttributeDto.SupplyMaxPower))
            .ForMember(x => x.ChargersMaxPower, opt => opt.MapFrom( s=> s.NetworkAttributeDto.ChargersMaxPower))
            .ForMember(x => x.IsPhotovoltaic, opt => opt.MapFrom( s=> s.NetworkAttributeDto.IsPhotovoltaic))
            .ForMember(x => x.IsAccumulation, opt => opt.MapFrom( s=> s.NetworkAttributeDto.IsAccumulation))
            .ForMember(x => x.TimeZone, opt =>opt.MapFrom( s=> s.NetworkAttributeDto.TimeZone))
            .ForMember(x => x.PhotovoltaicPeakPower, opt => opt.MapFrom( s=> s.NetworkAttributeDto.PhotovoltaicPeakPower))
            .ForMember(x => x.AccumulationMaxPower, opt => opt.MapFrom( s=> s.NetworkAttributeDto.AccumulationMaxPower))
            .ForMember(x => x.Arera, opt => opt.MapFrom( s=> s.NetworkAttributeDto.Arera))
            .ForMember(x => x.SlaveNumber, opt => opt.MapFrom( s=> s.NetworkAttributeDto.SlaveNumber))
            .ForMember(x => x.EnergyCostMulByThousand, opt => opt.MapFrom( s=> s.NetworkAttributeDto.EnergyCostMulByThousand))
            .ForMember(x => x.IsPhotovoltaicThreePhase, opt => opt.MapFrom( s=> s.NetworkAttributeDto.IsPhotovoltaicThreePhase));

        // This map and the next one match members by name only.
        CreateMap<CpoContract, CpoDto>();

        CreateMap<OtaPackageInfoContract, OtaPackageInfoDto>();

        // Built once for the constructor and captured by the Schedules lambda below. Camel case
        // with case-insensitive reading lets names such as "startTime" bind to StartTime.
        var serializeOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
        // Schedules travel as a JSON string on Wallbox and as a list on the request. A null string
        // makes JsonSerializer.Deserialize throw, and malformed JSON throws a JsonException while
        // mapping. The literal "null" yields a null list.
        CreateMap<Wallbox, UpdateEvseRequestContract>()
            .ForMember(x => x.EvseName, opt => opt.MapFrom( s => s.WallboxName))
            .ForMember(x => x.Sockets, opt => opt.MapFrom( s => new List<UpdateSocketRequestContract>()))
            .ForMember(x => x.Schedules, opt => opt.MapFrom(s => JsonSerializer.Deserialize<IList<ScheduleContract>>(s.Schedules, serializeOptions)));

        // Calls the UpdateEvseRequestContract method in another part of this partial class, which
        // registers more maps.
        UpdateEvseRequestContract();

        // Both directions match by name. Schedule lists inside other maps use this map for each
        // element when their element types are these two.
        CreateMap<ScheduleDto, ScheduleContract>().ReverseMap();

        // The vehicle maps on this and the next two lines work in both directions and match by
        // name.
        CreateMap<VehicleChargeSettingContract, VehicleChargeSettingDto>().ReverseMap();
        CreateMap<VehicleAttributesContract, VehicleAttributesDto>().ReverseMap();
        // A VehicleContract holding attribute or charge-setting values of the two types above has
        // them converted through those maps, in either direction.
        CreateMap<VehicleContract, VehicleDto>().ReverseMap();
        // The reason is named explicitly, and ReverseMap also maps it back to the contract.
        CreateMap<EcoCommandsInfoContract, EcoCommandsInfoDto>()
            .ForMember(d => d.CommandPreventingReason, opt => opt.MapFrom(s => s.CommandPreventingReason))
            .ReverseMap();

        // These four maps convert both ways by matching names; as with the other ReverseMap pairs
        // here, only the contract-to-DTO direction is checked for unmapped destination members.
        CreateMap<DeviceStartConfigurationCommandsContract, DeviceStartConfigurationCommandsDto>().ReverseMap();
        CreateMap<EcoCommandsContract, EcoCommandsDto>().ReverseMap();
        CreateMap<SocketCommandAuthorizationsContract, SocketCommandAuthorizationsDto>().ReverseMap();
        CreateMap<UpdateEvseRechargeModalityContract, UpdateEvseRechargeModalityDto>().ReverseMap();
    }

    /// <summary>
    /// A member is a user with a role, so its user part maps as any user contract does.
    /// </summary>
    private static void MapUser(IMemberConfigurationExpression<MemberContract, MemberDto, UserDto> opt) =>
        opt.MapFrom(o => (UserContract)o);
}
