/*
 * Registers AutoMapper maps that turn three device contract shapes (DeviceContract,
 * DeviceV3Contract and DeviceBleContract) into the same WallboxDto. Each map builds a fresh
 * WallboxAttributeDto for the Wallbox member by copying the flat source properties one by one. The
 * three maps differ only in which properties they copy, so the three source shapes reach callers
 * as one DTO. The maps are registered in the profile constructor when AutoMapper builds its
 * configuration, and the copying runs later, each time an IMapper maps one of these source types
 * to WallboxDto.
 */
using AutoMapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Contracts;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Network;
using System.Text.Json;

namespace prilalin.lorremex.services.AutoMapper
{
    public partial class ContractProfile : Profile
    {
        /// <summary>
        /// AutoMapper runs this constructor once while it builds the configuration that holds this
        /// profile, and each CreateMap call only records a rule that is applied on later Map calls.
        /// Because the class is partial, no other part of ContractProfile may declare another
        /// parameterless constructor, so any further maps for this profile have to be added here.
        /// The three registrations are independent because each has a distinct source type, so
        /// their order does not matter. Only the Wallbox member is configured explicitly, and
        /// AutoMapper's name-matching conventions fill the other WallboxDto members.
        /// </summary>
        public ContractProfile()
        {
            // The full map copies every listed attribute, including Arera, OcppId, IsMode2On and
            // MaxRechargePower, into a new WallboxAttributeDto. The object initializer assigns
            // only the properties named here, so any other WallboxAttributeDto property keeps its
            // default. The last property goes through an explicit (int?) cast, so the stored value
            // is whatever that C# conversion gives for the source's type. For example, if the
            // source were floating point, 7.9 would become 7 because the cast drops the fraction.
            // Adding a property to WallboxAttributeDto needs a matching line here and in the other
            // two maps.
            CreateMap<DeviceContract, WallboxDto>()
               .ForMember(dest => dest.Wallbox, opt => opt.MapFrom(s => new WallboxAttributeDto()
               {
                   WallboxName = s.WallboxName,
                   Arera = s.Arera,
                   Autostart = s.Autostart,
                   Photovoltaic = s.Photovoltaic,
                   SupplyGrid3F = s.SupplyGrid3F,
                   SupplyGridMaxPower = s.SupplyGridMaxPower,
                   HwVersion = s.HwVersion,
                   ESP32 = s.ESP32,
                   StmVersion = s.StmVersion,
                   Dpm = s.Dpm,
                   SCCLimit = s.SCCLimit,
                   EVSEIsThreePhase = s.EVSEIsThreePhase,
                   Address = s.Address,
                   Updated = s.Updated,
                   Schedules = s.Schedules,
                   WifiEnabled = s.WifiEnabled,
                   WifiSSID = s.WifiSSID,
                   ManagementOption = s.ManagementOption,
                   Scheduling = s.Scheduling,
                   WiringTypeIsThreePhase = s.WiringTypeIsThreePhase,
                   IsOcppMode = s.IsOcppMode,
                   OcppServer = s.OcppServer,
                   OcppId = s.OcppId,
                   Autoupdate = s.Autoupdate,
                   EVSEState = s.EVSEState,
                   LastEnergy = s.LastEnergy,
                   LastTime = s.LastTime,
                   LastPower = s.LastPower,
                   LastUId = s.LastUId,
                   LastSessionId = s.LastSessionId,
                   LastStatus = s.LastStatus,
                   LastMaxInstallationCurrent = s.LastMaxInstallationCurrent,
                   OperationgMode = s.OperationgMode,
                   MaxInstallationCurrent = s.MaxInstallationCurrent,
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
                   LocalMasterStaticAvailablePower = s.LocalMasterStaticAvailablePower,
                   MaxRechargePower = (int?)s.MaxRechargePower
               }));

            // This map has the same shape as the DeviceContract map but lists fewer properties. It
            // does not assign Arera, OcppId, IsMode2On or MaxRechargePower, so in a WallboxDto
            // mapped from DeviceV3Contract those four attributes keep the values
            // WallboxAttributeDto gives them on construction. Code that reads them cannot tell
            // that default apart from a real value when the DTO came from this source. To carry
            // one of them over from this source, the property has to be added to this initializer
            // by hand, because name conventions do not reach inside a MapFrom lambda.
            CreateMap<DeviceV3Contract, WallboxDto>()
               .ForMember(dest => dest.Wallbox, opt => opt.MapFrom(s => new WallboxAttributeDto()
               {
                   WallboxName = s.WallboxName,
                Autostart = s.Autostart,
                   Photovoltaic = s.Photovoltaic,
                   SupplyGrid3F = s.SupplyGrid3F,
                   SupplyGridMaxPower = s.SupplyGridMaxPower,
                   HwVersion = s.HwVersion,
                   ESP32 = s.ESP32,
                   StmVersion = s.StmVersion,
                   Dpm = s.Dpm,
                   SCCLimit = s.SCCLimit,
                   EVSEIsThreePhase = s.EVSEIsThreePhase,
                   Address = s.Address,
                   Updated = s.Updated,
                   Schedules = s.Schedules,
                   WifiEnabled = s.WifiEnabled,
                   WifiSSID = s.WifiSSID,
                   ManagementOption = s.ManagementOption,
                   Scheduling = s.Scheduling,
                   WiringTypeIsThreePhase = s.WiringTypeIsThreePhase,
                   IsOcppMode = s.IsOcppMode,
                   OcppServer = s.OcppServer,
                Autoupdate = s.Autoupdate,
                   EVSEState = s.EVSEState,
                   LastEnergy = s.LastEnergy,
                   LastTime = s.LastTime,
                   LastPower = s.LastPower,
                   LastUId = s.LastUId,
                   LastSessionId = s.LastSessionId,
                   LastStatus = s.LastStatus,
                   LastMaxInstallationCurrent = s.LastMaxInstallationCurrent,
                   OperationgMode = s.OperationgMode,
                MaxInstallationCurrent = s.MaxInstallationCurrent,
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
                   LocalMasterStaticAvailablePower = s.LocalMasterStaticAvailablePower
               }));

            // This map copies the same list of properties as the DeviceContract map, including
            // OcppId, IsMode2On and the (int?) cast of MaxRechargePower. That keeps a WallboxDto
            // built from DeviceBleContract data with the same populated attributes as one built
            // from a DeviceContract. A new WallboxAttributeDto is created inside the lambda on
            // every mapping, so each mapped WallboxDto gets its own attribute object rather than
            // sharing one. Changes to the shared attribute list should be made in this map and the
            // DeviceContract map together, or the two sources will start to produce DTOs that
            // differ.
            CreateMap<DeviceBleContract, WallboxDto>()
               .ForMember(dest => dest.Wallbox, opts => opts.MapFrom(s => new WallboxAttributeDto()
               {
                   WallboxName = s.WallboxName,
                   Arera = s.Arera,
                   Autostart = s.Autostart,
                   Photovoltaic = s.Photovoltaic,
                   SupplyGrid3F = s.SupplyGrid3F,
                   SupplyGridMaxPower = s.SupplyGridMaxPower,
                   HwVersion = s.HwVersion,
                   ESP32 = s.ESP32,
                   StmVersion = s.StmVersion,
                   Dpm = s.Dpm,
                   SCCLimit = s.SCCLimit,
                   EVSEIsThreePhase = s.EVSEIsThreePhase,
                   Address = s.Address,
                   Updated = s.Updated,
                   Schedules = s.Schedules,
                   WifiEnabled = s.WifiEnabled,
                   WifiSSID = s.WifiSSID,
                   ManagementOption = s.ManagementOption,
                   Scheduling = s.Scheduling,
                   WiringTypeIsThreePhase = s.WiringTypeIsThreePhase,
                   IsOcppMode = s.IsOcppMode,
                   OcppServer = s.OcppServer,
                OcppId = s.OcppId,
                   Autoupdate = s.Autoupdate,
                EVSEState = s.EVSEState,
                   LastEnergy = s.LastEnergy,
                   LastTime = s.LastTime,
                   LastPower = s.LastPower,
                   LastUId = s.LastUId,
                   LastSessionId = s.LastSessionId,
                   LastStatus = s.LastStatus,
                   LastMaxInstallationCurrent = s.LastMaxInstallationCurrent,
                   OperationgMode = s.OperationgMode,
                MaxInstallationCurrent = s.MaxInstallationCurrent,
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
                   LocalMasterStaticAvailablePower = s.LocalMasterStaticAvailablePower,
                   MaxRechargePower = (int?)s.MaxRechargePower
            }));
        }
    }
}
