/*
 * Defines the editable attribute set of one wallbox: identity and firmware strings, grid and phase
 * configuration, Wi-Fi and OCPP settings, schedules, and the readings of the last session. Every
 * member is read-write, and the copy method returns the concrete WallboxAttributeDto class rather
 * than this interface.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos;

public interface IWallboxAttributeDto
{
    string WallboxName { get; set; }
    bool Arera { get; set; }
    bool Autostart { get; set; }
    bool Photovoltaic { get; set; }
    bool SupplyGrid3F { get; set; }
    uint SupplyGridMaxPower { get; set; }
    string HwVersion { get; set; }
    string ESP32 { get; set; }
    string StmVersion { get; set; }
    bool Dpm { get; set; }
    uint SCCLimit { get; set; }
    bool EVSEIsThreePhase { get; set; }
    string Address { get; set; }
    DateTime Updated { get; set; }
    /// <summary>
    /// A list is a reference type, so assigning it to another object shares the same list instance.
    /// </summary>
    IList<ScheduleDto> Schedules { get; set; }
    bool WifiEnabled { get; set; }
    string WifiSSID { get; set; }
    bool ManagementOption { get; set; }
    bool Scheduling { get; set; }
    bool WiringTypeIsThreePhase { get; set; }
    bool IsOcppMode { get; set; }
    string OcppServer { get; set; }
    string OcppId { get; set; }
    bool Autoupdate { get; set; }
    EVSEState EVSEState { get; set; }
    int LastEnergy { get; set; }
    TimeSpan LastTime { get; set; }
    decimal LastPower { get; set; }
    string LastUId { get; set; }
    /// <summary>
    /// Holds a DateTime despite its name; ISocket keeps a long LastSessionId alongside a separate
    /// LastSessionIdDateTime.
    /// </summary>
    DateTime LastSessionId { get; set; }
    EVSEState LastStatus { get; set; }
    uint LastMaxInstallationCurrent { get; set; }
    EVSEOperationgMode OperationgMode { get; set; }
    uint MaxInstallationCurrent { get; set; }
    bool IsMode2On { get; set; }
    byte SlaveId { get; set; }
    bool Active { get; set; }
    AcPhaseLineId AcPhaseLineId1 { get; set; }
    AcPhaseLineId AcPhaseLineId2 { get; set; }
    AcPhaseLineId AcPhaseLineId3 { get; set; }
    uint GridMaxCurrentL1 { get; set; }
    uint GridMaxCurrentL2 { get; set; }
    uint GridMaxCurrentL3 { get; set; }
    /// <summary>
    /// The only nullable DateTime here, so it can hold no date at all.
    /// </summary>
    DateTime? WarrantyExpiration { get; set; }
    bool CanBeAutomaticallyUpdate { get; set; }
    bool EcoModeEnabled { get; set; }
    bool ThreePhaseAutoSwitchOn { get; set; }
    DryContactModes DryContact { get; set; }
    bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    bool IsDynamicLoadManagementOn { get; set; }
    int LastSupplyGridInstantCurrentL1 { get; set; }
    int LastSupplyGridInstantCurrentL2 { get; set; }
    int LastSupplyGridInstantCurrentL3 { get; set; }
    ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
    EVSETypology EVSETypology { get; set; }
    uint LocalMasterStaticAvailablePower { get; set; }
    /// <summary>
    /// The only nullable number here, so null stays distinct from 0.
    /// </summary>
    int? MaxRechargePower { get; set; }

    /// <summary>
    /// Returns the class type, so callers reach its members without a cast.
    /// </summary>
    WallboxAttributeDto CreateDeepCopy();
}
