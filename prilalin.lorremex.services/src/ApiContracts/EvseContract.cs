/*
 * Describes one charger as exchanged with the API: identity, configuration flags, grid and phase
 * limits, last measured currents, assigned firmware and software packages, and its sockets.
 * EvseWithNetworkContract extends it with network data. EvseContractResolver maps it to WallboxDto
 * when Sockets holds at most one entry and to UrbanDto otherwise, so Sockets must not be null when
 * that conversion runs.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts
{
    public class EvseContract
    {
        #region Properties

        public string Id { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceProfile { get; set; }

        public string DeviceProfileId { get; set; }

        public string EvseName { get; set; }

        public bool Autostart { get; set; }

        public bool Photovoltaic { get; set; }

        public bool SupplyGrid3F { get; set; }

        public uint SupplyGridMaxPower { get; set; }

        public string SoftwareVersion { get; set; }

        public string FirmwareVersion { get; set; }
        
        /// <summary>
        /// Init-only, like AssignedSoftwarePackage, so the package can be set only while the object
        /// is being initialized and not changed afterwards.
        /// </summary>
        public OtaPackageInfoContract AssignedFirmwarePackage { get; init; }
        
        public OtaPackageInfoContract AssignedSoftwarePackage { get; init; }

        public uint SCCLimit { get; set; }

        public bool EvseIsThreePhase { get; set; }

        public DateTime? Updated { get; set; }

        public IList<ScheduleContract> Schedules { get; set; }

        public bool WifiEnabled { get; set; }

        public string WifiSSID { get; set; }

        public bool Scheduling { get; set; }

        public bool IsOcppMode { get; set; }

        public string OcppServer { get; set; }

        public bool CanBeAutomaticallyUpdate { get; set; }

        public EVSEState LastStatus { get; set; }

        public EVSEOperationgMode OperationMode { get; set; }

        public bool IsMode2On { get; set; }

        public byte SlaveId { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// One phase assignment per charger line, lining up with the L1 to L3 grid maximums and
        /// instant supply currents further down.
        /// </summary>
        public AcPhaseLineId AcPhaseLineId1 { get; set; }

        public AcPhaseLineId AcPhaseLineId2 { get; set; }

        public AcPhaseLineId AcPhaseLineId3 { get; set; }

        public uint GridMaxCurrentL1 { get; set; }

        public uint GridMaxCurrentL2 { get; set; }

        public uint GridMaxCurrentL3 { get; set; }

        public DateTime? WarrantyExpiration { get; set; }

        public TimeSpan LastTime { get; set; }

        /// <summary>
        /// Signed, unlike the uint grid maximums, so these readings can hold negative values.
        /// </summary>
        public int LastSupplyGridInstantCurrentL1 { get; set; }

        public int LastSupplyGridInstantCurrentL2 { get; set; }

        public int LastSupplyGridInstantCurrentL3 { get; set; }

        public bool EcoModeEnabled { get; set; }

        public bool ThreePhaseAutoSwitchOn { get; set; }

        public DryContactModes DryContact { get; set; }

        public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }

        public bool IsDynamicLoadManagementOn { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays distinct from zero.
        /// </summary>
        public uint? LocalMasterStaticAvailablePower { get; set; }

        /// <summary>
        /// Indica che il device ha il supporto hw per reti indicato.
        /// </summary>
        public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }

        /// <summary>
        /// Evse typology, used by app to set eco default mode. If galvanic is present as a dry contact to free
        /// or external share property is false, eco mode represents the configuration to set for
        /// sharable wallboxs.
        /// </summary>
        public EVSETypology EvseTypology { get; set; }

        /// <summary>
        /// Its Count decides the DTO kind in EvseContractResolver. For example, zero or one socket
        /// gives WallboxDto, while two sockets give UrbanDto.
        /// </summary>
        public IList<SocketContract> Sockets { get; set; }

        public bool Arera { get; set; }

        public bool Dpm { get; set; }

        #endregion
    }
}
