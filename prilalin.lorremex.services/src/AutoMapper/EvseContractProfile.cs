/*
 * Registers AutoMapper maps that move charger data between the API contracts (EvseContract,
 * SocketContract), the app-facing EvseDto, and the WallboxDto and UrbanDto shapes. Toward EvseDto,
 * the maps flatten WallboxDto's nested WallboxAttribute into flat members and build a socket list.
 * The reverse maps rebuild WallboxAttribute from flat members and take the id, OCPP id, session
 * time and token from the socket flagged IsPrimary. Interface targets (ISocket, IWallboxDto, and
 * EvseDto from IWallboxDto) go through resolver classes, while concrete pairs are described member
 * by member. The UrbanDto maps build on the WallboxDto rules, either through IncludeBase or by
 * repeating them.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.AutoMapper.Resolvers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace prilalin.lorremex.services.AutoMapper
{
    public partial class EvseContractProfile : Profile
    {
        /// <summary>
        /// AutoMapper runs this constructor when the profile is added to a MapperConfiguration.
        /// Each CreateMap call here only records a rule; nothing is mapped until a mapper built
        /// from that configuration is used.
        /// </summary>
        public EvseContractProfile()
        {
            // Registers the patch-request contract maps in this same profile, so they are
            // configured and validated together with the maps below.
            CreatePatchEvseRequestContractMaps();

            // ISocket is an interface, so AutoMapper cannot build it by matching members.
            // ConvertUsing hands the whole conversion to SocketContractResolver, and the
            // EvseContract to UrbanDto map relies on this map for each element of its Sockets
            // list.
            CreateMap<SocketContract, ISocket>().ConvertUsing<SocketContractResolver>();
            // With no member rules, each SocketDto member is filled from the SocketContract member
            // of the same name. Unlike the ISocket map above, this produces the concrete DTO
            // directly.
            CreateMap<SocketContract, SocketDto>();

            // EvseDto members not listed here are filled by name from EvseContract. The six
            // ignored members get no value from the contract: Ignore leaves them at their defaults
            // and stops AssertConfigurationIsValid from reporting them as unmapped.
            CreateMap<EvseContract, EvseDto>()
                .ForMember(d => d.PendingUpdate, opt => opt.Ignore())
                .ForMember(d => d.Puk, opt => opt.Ignore())
                .ForMember(d => d.WifiPassword, opt => opt.Ignore())
                .ForMember(d => d.WizardIsInEditMode, opt => opt.Ignore())
                .ForMember(d => d.WizardCompleted, opt => opt.Ignore())
                .ForMember(d => d.ManualInsertWifiCredential, opt => opt.Ignore())
                ;

                 // A source typed as IWallboxDto is converted entirely by EvseDtoResolver; no
                 // member rules are attached to this interface pair.
                 CreateMap<IWallboxDto, EvseDto>().ConvertUsing<EvseDtoResolver>(); //EvseDto

                // Flattens WallboxDto into EvseDto. Top-level members with matching names map by
                // convention, while most settings are read one level down from WallboxAttribute,
                // some under other names: ESP32 becomes SoftwareVersion, StmVersion becomes
                // FirmwareVersion and WallboxType becomes DeviceProfile. The expression is kept in
                // exp so that the following statements add more rules to the same map.
                var exp = CreateMap<WallboxDto, EvseDto>()
                .ForMember(d => d.DeviceProfile, opt => opt.MapFrom(o => o.WallboxType))
                .ForMember(d => d.EvseName, opt => opt.MapFrom(o => o.WallboxAttribute.WallboxName))
                .ForMember(d => d.Autostart, opt => opt.MapFrom(o => o.WallboxAttribute.Autostart))
                .ForMember(d => d.Photovoltaic, opt => opt.MapFrom(o => o.WallboxAttribute.Photovoltaic))
                .ForMember(d => d.SupplyGrid3F, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGrid3F))
                .ForMember(d => d.SupplyGridMaxPower, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridMaxPower))
                .ForMember(d => d.SoftwareVersion, opt => opt.MapFrom(o => o.WallboxAttribute.ESP32))
                .ForMember(d => d.FirmwareVersion, opt => opt.MapFrom(o => o.WallboxAttribute.StmVersion))
                .ForMember(d => d.AssignedFirmwarePackage, opt => opt.Ignore())
                .ForMember(d => d.AssignedSoftwarePackage, opt => opt.Ignore())
                // The backend knows the phases from the device profile; the app only reads them.
                .ForMember(d => d.EVSEIsThreePhase, opt => opt.Ignore())
                .ForMember(d => d.SCCLimit, opt => opt.MapFrom(o => o.WallboxAttribute.SCCLimit))
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => o.WallboxAttribute.Updated))
                .ForMember(d => d.Schedules, opt => opt.MapFrom(o => o.WallboxAttribute.Schedules))
                .ForMember(d => d.WifiEnabled, opt => opt.MapFrom(o => o.WallboxAttribute.WifiEnabled))
                .ForMember(d => d.WifiSSID, opt => opt.MapFrom(o => o.WallboxAttribute.WifiSSID))
                .ForMember(d => d.Scheduling, opt => opt.MapFrom(o => o.WallboxAttribute.Scheduling));

            // Continues the same map through exp. OperationMode reads the attribute member spelled
            // OperationgMode, and EvseTypology reads EVSETypology; the reverse map writes those
            // same attribute members, so renames must be made in both directions. For the Sockets
            // rule that follows, a WallboxDto with Id 7 and SerialNumber S1 yields one SocketDto
            // with Id 7, SerialNumber S1 and IsPrimary true. Its DeviceToken is the first
            // ThingsBoard token, or null when ThingsBoardTokens is null or empty.
            exp.ForMember(d => d.IsOcppMode, opt => opt.MapFrom(o => o.WallboxAttribute.IsOcppMode))
                .ForMember(d => d.OcppServer, opt => opt.MapFrom(o => o.WallboxAttribute.OcppServer))
                .ForMember(d => d.CanBeAutomaticallyUpdate, opt => opt.MapFrom(o => o.WallboxAttribute.CanBeAutomaticallyUpdate))
                .ForMember(d => d.LastStatus, opt => opt.MapFrom(o => o.WallboxAttribute.LastStatus))
                .ForMember(d => d.OperationMode, opt => opt.MapFrom(o => o.WallboxAttribute.OperationgMode))
                .ForMember(d => d.IsMode2On, opt => opt.MapFrom(o => o.WallboxAttribute.IsMode2On))
                .ForMember(d => d.SlaveId, opt => opt.MapFrom(o => o.WallboxAttribute.SlaveId))
                .ForMember(d => d.Active, opt => opt.MapFrom(o => o.WallboxAttribute.Active))
                .ForMember(d => d.AcPhaseLineId1, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId1))
                .ForMember(d => d.AcPhaseLineId2, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId2))
                .ForMember(d => d.AcPhaseLineId3, opt => opt.MapFrom(o => o.WallboxAttribute.AcPhaseLineId3))
                .ForMember(d => d.GridMaxCurrentL1, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL1))
                .ForMember(d => d.GridMaxCurrentL2, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL2))
                .ForMember(d => d.GridMaxCurrentL3, opt => opt.MapFrom(o => o.WallboxAttribute.GridMaxCurrentL3))
                .ForMember(d => d.WarrantyExpiration, opt => opt.MapFrom(o => o.WallboxAttribute.WarrantyExpiration))
                .ForMember(d => d.LastTime, opt => opt.MapFrom(o => o.WallboxAttribute.LastTime))
                .ForMember(d => d.LastSupplyGridInstantCurrentL1, opt => opt.MapFrom(o => o.WallboxAttribute.LastSupplyGridInstantCurrentL1))
                .ForMember(d => d.LastSupplyGridInstantCurrentL2, opt => opt.MapFrom(o => o.WallboxAttribute.LastSupplyGridInstantCurrentL2))
                .ForMember(d => d.LastSupplyGridInstantCurrentL3, opt => opt.MapFrom(o => o.WallboxAttribute.LastSupplyGridInstantCurrentL3))
                .ForMember(d => d.EcoModeEnabled, opt => opt.MapFrom(o => o.WallboxAttribute.EcoModeEnabled))
                .ForMember(d => d.ThreePhaseAutoSwitchOn, opt => opt.MapFrom(o => o.WallboxAttribute.ThreePhaseAutoSwitchOn))
                .ForMember(d => d.DryContact, opt => opt.MapFrom(o => o.WallboxAttribute.DryContact))
                .ForMember(d => d.SupplyGridCurrentExtendedRangeSensorOn, opt => opt.MapFrom(o => o.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn))
                .ForMember(d => d.IsDynamicLoadManagementOn, opt => opt.MapFrom(o => o.WallboxAttribute.IsDynamicLoadManagementOn))
                .ForMember(d => d.LocalMasterStaticAvailablePower, opt => opt.MapFrom(o => o.WallboxAttribute.LocalMasterStaticAvailablePower))
                .ForMember(d => d.ConnectivityTypeForScenario, opt => opt.MapFrom(o => o.WallboxAttribute.ConnectivityTypeForScenario))
                .ForMember(d => d.EvseTypology, opt => opt.MapFrom(o => o.WallboxAttribute.EVSETypology));

            // A wallbox is its own single, primary socket, and the UrbanDto map overrides that rule.
            exp.ForMember(d => d.Sockets, opt => opt.MapFrom(o => new List<SocketDto>
                {
                    new() { Id = o.Id, SerialNumber = o.SerialNumber, IsPrimary = true, OcppId = o.WallboxAttribute.OcppId, DeviceToken = o.ThingsBoardTokens == null ? null : o.ThingsBoardTokens.Select(x => x.Token).FirstOrDefault() }
                }))
                .ForMember(d => d.Arera, opt => opt.MapFrom(o => o.WallboxAttribute.Arera))
                .ForMember(d => d.Dpm, opt => opt.MapFrom(o => o.WallboxAttribute.Dpm));

            // IncludeBase copies every member rule of the WallboxDto to EvseDto map into this one,
            // including the whole attribute flattening. Only Sockets is redefined, so an urban
            // unit's own socket collection goes through MapSockets instead of the one-socket list
            // built from the unit's Id and SerialNumber.
            CreateMap<UrbanDto, EvseDto>()
                .IncludeBase<WallboxDto, EvseDto>()
                .ForMember(d => d.Sockets, opt => opt.MapFrom(src => MapSockets(src.Sockets)))
                ;

            // A source typed as IEvse is converted wholesale by IEvseDtoResolver. The member rules
            // for the concrete pairs are in the EvseDto to WallboxDto and UrbanDto maps below.
            // That map takes Id from the primary socket, not from EvseDto's own Id. With sockets 3
            // and 5 where only 5 is primary, the WallboxDto gets Id 5, and ThingsBoardTokens
            // becomes a one-element list pairing socket 5's DeviceToken with the EvseDto's
            // SerialNumber.
            CreateMap<IEvse, IWallboxDto>().ConvertUsing<IEvseDtoResolver>();
            // The nested WallboxAttribute is rebuilt on every map, so any attribute not listed
            // here is lost on the way back. OcppId and LastSessionId come from the primary socket:
            // First throws if Sockets has no socket with IsPrimary set. The socket's LastSessionId
            // is read as Unix milliseconds and turned into a UTC DateTime, so 60000 becomes
            // one minute past the Unix epoch. MaxRechargePower is always sent as 0, and a null
            // LocalMasterStaticAvailablePower is sent as 0.
            CreateMap<EvseDto, WallboxDto>()
                .ForMember(d => d.WallboxType, opt => opt.MapFrom(o => o.DeviceProfile))
                .ForMember(d => d.WallboxAttribute, opt => opt
                    .MapFrom(o => new WallboxAttributeDto
                    {
                        WallboxName = o.EvseName,
                        Arera = o.Arera,
                        Dpm = o.Dpm,
                        Autostart = o.Autostart,
                        Photovoltaic = o.Photovoltaic,
                        SupplyGrid3F = o.SupplyGrid3F,
                        SupplyGridMaxPower = o.SupplyGridMaxPower,
                        ESP32 = o.SoftwareVersion,
                        StmVersion = o.FirmwareVersion,
                        SCCLimit = o.SCCLimit,
                        EVSEIsThreePhase = o.EVSEIsThreePhase,
                        Schedules = o.Schedules,
                        WifiEnabled = o.WifiEnabled,
                        WifiSSID = o.WifiSSID,
                        Scheduling = o.Scheduling,

                        IsOcppMode = o.IsOcppMode,
                        OcppServer = o.OcppServer,
                        OcppId = o.Sockets.First(o => o.IsPrimary).OcppId,
                        LastTime = o.LastTime,
                        LastStatus = o.LastStatus,
                        OperationgMode = o.OperationMode,
                        IsMode2On = o.IsMode2On,
                        SlaveId = o.SlaveId,
                        Active = o.Active,
                        AcPhaseLineId1 = o.AcPhaseLineId1,
                        AcPhaseLineId2 = o.AcPhaseLineId2,
                        AcPhaseLineId3 = o.AcPhaseLineId3,
                        GridMaxCurrentL1 = o.GridMaxCurrentL1,
                        GridMaxCurrentL2 = o.GridMaxCurrentL2,
                        GridMaxCurrentL3 = o.GridMaxCurrentL3,
                        WarrantyExpiration = o.WarrantyExpiration,

                        CanBeAutomaticallyUpdate = o.CanBeAutomaticallyUpdate,

                        EcoModeEnabled = o.EcoModeEnabled,
                        ThreePhaseAutoSwitchOn = o.ThreePhaseAutoSwitchOn,
                        DryContact = o.DryContact,
                        SupplyGridCurrentExtendedRangeSensorOn = o.SupplyGridCurrentExtendedRangeSensorOn,
                        IsDynamicLoadManagementOn = o.IsDynamicLoadManagementOn,
                        LastSupplyGridInstantCurrentL1 = o.LastSupplyGridInstantCurrentL1,
                        LastSupplyGridInstantCurrentL2 = o.LastSupplyGridInstantCurrentL2,
                        LastSupplyGridInstantCurrentL3 = o.LastSupplyGridInstantCurrentL3,
                        LocalMasterStaticAvailablePower = o.LocalMasterStaticAvailablePower ?? 0,
                        ConnectivityTypeForScenario = o.ConnectivityTypeForScenario,
                        MaxRechargePower = 0,
                        EVSETypology = o.EvseTypology,
                        LastSessionId = DateTimeOffset.FromUnixTimeMilliseconds(o.Sockets.First(o => o.IsPrimary).LastSessionId).UtcDateTime,
                    })
                )
                .ForMember(d => d.Id, opt => opt.MapFrom(o => o.Sockets.First(o => o.IsPrimary).Id))
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.ThingsBoardTokens, opt => opt.MapFrom(o => new List<SocketTokenDto> { new SocketTokenDto(o.Sockets.First(o => o.IsPrimary).DeviceToken, o.SerialNumber) }));

               // IncludeBase reuses the EvseDto to WallboxDto rules, including the rule that needs
               // a primary socket in Sockets.
               CreateMap<EvseDto, UrbanDto>()
                .IncludeBase<EvseDto, WallboxDto>();

            // An EvseContract requested as IWallboxDto goes through EvseContractResolver. The
            // concrete WallboxDto map that follows takes Id and SerialNumber straight from the
            // contract, with no primary-socket lookup. It ignores ThingsBoardTokens,
            // ProductionDate, WallboxFirmware and the wizard and Wi-Fi credential members, which
            // therefore keep their defaults.
            CreateMap<EvseContract, IWallboxDto>().ConvertUsing<EvseContractResolver>();

            //WallboxDtoProfile
            CreateMap<EvseContract, WallboxDto>()
                .ForMember(d => d.Id, opt => opt.MapFrom(o => o.Id))
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.WallboxType, opt => opt.MapFrom(o => o.DeviceProfile))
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
                .ForMember(d => d.WallboxAttribute, opt =>
                {
                    // The four-argument MapFrom receives the source contract, the destination, the
                    // destination member and the ResolutionContext; only the source and the
                    // context are used. Through the context's Mapper, Schedules is mapped with
                    // this same configuration, so the element map for ScheduleDto has to be
                    // registered. First(IsPrimary) throws InvalidOperationException when no socket
                    // is flagged primary, and ArgumentNullException when Sockets is null. When
                    // several sockets are flagged primary, the earliest one in list order is used.
                    opt.MapFrom((s, a, b, c) =>
                    {
                        // A new WallboxAttributeDto is built on every map, so members absent from
                        // this initializer keep whatever WallboxAttributeDto's constructor gives
                        // them. EVSEIsThreePhase is copied here from the contract, whereas the
                        // WallboxDto to EvseDto direction ignores it. A null
                        // LocalMasterStaticAvailablePower becomes 0, and MaxRechargePower is 0
                        // whatever the contract holds. LastSessionId treats the primary socket's
                        // value as Unix milliseconds, so 1500 becomes 1.5 seconds past the Unix
                        // epoch in UTC; values outside DateTimeOffset's range throw
                        // ArgumentOutOfRangeException.
                        return new WallboxAttributeDto
                        {
                            WallboxName = s.EvseName,
                            Arera = s.Arera,
                            Dpm = s.Dpm,
                            OcppId = s.Sockets.First(o => o.IsPrimary).OcppId,
                            Autostart = s.Autostart,
                            Photovoltaic = s.Photovoltaic,
                            SupplyGrid3F = s.SupplyGrid3F,
                            SupplyGridMaxPower = s.SupplyGridMaxPower,
                            ESP32 = s.SoftwareVersion,
                            StmVersion = s.FirmwareVersion,
                            SCCLimit = s.SCCLimit,
                            EVSEIsThreePhase = s.EvseIsThreePhase,
                            Schedules = c.Mapper.Map<List<ScheduleDto>>(s.Schedules),
                            WifiEnabled = s.WifiEnabled,
                            WifiSSID = s.WifiSSID,
                            Scheduling = s.Scheduling,

                            IsOcppMode = s.IsOcppMode,
                            OcppServer = s.OcppServer,
                            LastTime = s.LastTime,
                            LastStatus = s.LastStatus,
                            OperationgMode = s.OperationMode,
                            IsMode2On = s.IsMode2On,
                            SlaveId = s.SlaveId,
                            Active = s.Active,
                            AcPhaseLineId1 = s.AcPhaseLineId1,
                            AcPhaseLineId2 = s.AcPhaseLineId2,
                            AcPhaseLineId3 = s.AcPhaseLineId3,
                            GridMaxCurrentL1 = s.GridMaxCurrentL1,
                            GridMaxCurrentL2 = s.GridMaxCurrentL2,
                            GridMaxCurrentL3 = s.GridMaxCurrentL3,
                            WarrantyExpiration = s.WarrantyExpiration,
                            CanBeAutomaticallyUpdate = s.CanBeAutomaticallyUpdate,
                            EcoModeEnabled = s.EcoModeEnabled,
                            ThreePhaseAutoSwitchOn = s.ThreePhaseAutoSwitchOn,
                            SupplyGridCurrentExtendedRangeSensorOn = s.SupplyGridCurrentExtendedRangeSensorOn,
                            DryContact = s.DryContact,
                            IsDynamicLoadManagementOn = s.IsDynamicLoadManagementOn,
                            LastSupplyGridInstantCurrentL1 = s.LastSupplyGridInstantCurrentL1,
                            LastSupplyGridInstantCurrentL2 = s.LastSupplyGridInstantCurrentL2,
                            LastSupplyGridInstantCurrentL3 = s.LastSupplyGridInstantCurrentL3,
                            LocalMasterStaticAvailablePower = s.LocalMasterStaticAvailablePower ?? 0,
                            MaxRechargePower = 0,
                            ConnectivityTypeForScenario = s.ConnectivityTypeForScenario,
                            EVSETypology = s.EvseTypology,
                            LastSessionId = DateTimeOffset.FromUnixTimeMilliseconds(s.Sockets.First(o => o.IsPrimary).LastSessionId).UtcDateTime,
                        };
                    });

                });

            // This map is written out in full instead of using IncludeBase, so it repeats the
            // rules of the EvseContract to WallboxDto map, and a change to one must be copied to
            // the other. Sockets is mapped through the context to List<ISocket>, so each
            // SocketContract goes through SocketContractResolver. PrimarySocket is ignored and is
            // not set by this map.
            CreateMap<EvseContract, UrbanDto>()
                .ForMember(d => d.Sockets, opt => opt.MapFrom((o, a, b, c) => c.Mapper.Map<List<ISocket>>(o.Sockets)))
                .ForMember(d => d.PrimarySocket, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.MapFrom(o => o.Id))
                .ForMember(d => d.SerialNumber, opt => opt.MapFrom(o => o.SerialNumber))
                .ForMember(d => d.WallboxType, opt => opt.MapFrom(o => o.DeviceProfile))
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
                .ForMember(d => d.WallboxAttribute, opt =>
                {
                    // This attribute builder never reads Sockets, so unlike the WallboxDto version
                    // it needs no primary socket and does not throw when no socket is flagged.
                    // OcppId and LastSessionId are not set and keep WallboxAttributeDto's own
                    // values.
                    opt.MapFrom((s, a, b, c) =>
                    {
                        // Apart from the two socket-derived members, this initializer sets the
                        // same members as the WallboxDto version. It uses the same fixed 0 for
                        // MaxRechargePower and the same null-to-0 rule for
                        // LocalMasterStaticAvailablePower, and maps Schedules through the context.
                        return new WallboxAttributeDto
                        {
                            WallboxName = s.EvseName,
                            Arera = s.Arera,
                            Dpm = s.Dpm,
                            Autostart = s.Autostart,
                            Photovoltaic = s.Photovoltaic,
                            SupplyGrid3F = s.SupplyGrid3F,
                            SupplyGridMaxPower = s.SupplyGridMaxPower,
                            ESP32 = s.SoftwareVersion,
                            StmVersion = s.FirmwareVersion,
                            SCCLimit = s.SCCLimit,
                            EVSEIsThreePhase = s.EvseIsThreePhase,
                            Schedules = c.Mapper.Map<List<ScheduleDto>>(s.Schedules),
                            WifiEnabled = s.WifiEnabled,
                            WifiSSID = s.WifiSSID,
                            Scheduling = s.Scheduling,

                            IsOcppMode = s.IsOcppMode,
                            OcppServer = s.OcppServer,
                            LastTime = s.LastTime,
                            LastStatus = s.LastStatus,
                            OperationgMode = s.OperationMode,
                            IsMode2On = s.IsMode2On,
                            SlaveId = s.SlaveId,
                            Active = s.Active,
                            AcPhaseLineId1 = s.AcPhaseLineId1,
                            AcPhaseLineId2 = s.AcPhaseLineId2,
                            AcPhaseLineId3 = s.AcPhaseLineId3,
                            GridMaxCurrentL1 = s.GridMaxCurrentL1,
                            GridMaxCurrentL2 = s.GridMaxCurrentL2,
                            GridMaxCurrentL3 = s.GridMaxCurrentL3,
                            WarrantyExpiration = s.WarrantyExpiration,
                            CanBeAutomaticallyUpdate = s.CanBeAutomaticallyUpdate,
                            EcoModeEnabled = s.EcoModeEnabled,
                            ThreePhaseAutoSwitchOn = s.ThreePhaseAutoSwitchOn,
                            SupplyGridCurrentExtendedRangeSensorOn = s.SupplyGridCurrentExtendedRangeSensorOn,
                            DryContact = s.DryContact,
                            IsDynamicLoadManagementOn = s.IsDynamicLoadManagementOn,
                            LastSupplyGridInstantCurrentL1 = s.LastSupplyGridInstantCurrentL1,
                            LastSupplyGridInstantCurrentL2 = s.LastSupplyGridInstantCurrentL2,
                            LastSupplyGridInstantCurrentL3 = s.LastSupplyGridInstantCurrentL3,
                            LocalMasterStaticAvailablePower = s.LocalMasterStaticAvailablePower ?? 0,
                            MaxRechargePower = 0,
                            ConnectivityTypeForScenario = s.ConnectivityTypeForScenario,
                            EVSETypology = s.EvseTypology,
                        };
                    });
                });
        }
    }
}
