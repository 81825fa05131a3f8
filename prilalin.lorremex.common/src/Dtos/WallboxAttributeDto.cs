/*
 * Holds a charger's configuration and last-session values as settable properties behind
 * IWallboxAttributeDto, and can make an independent copy of itself. CreateDeepCopy starts from a
 * memberwise clone, which copies every value and shares every reference. It then replaces only
 * Schedules with a freshly built list, so changing the copy's list leaves the source's list
 * untouched.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos;

public class WallboxAttributeDto : IWallboxAttributeDto
{
    public string WallboxName { get; set; }
    public bool Arera { get; set; }
    public bool Autostart { get; set; }
    public bool Photovoltaic { get; set; }
    public bool SupplyGrid3F { get; set; }
    public uint SupplyGridMaxPower { get; set; }
    public string HwVersion { get; set; }
    public string ESP32 { get; set; }
    public string StmVersion { get; set; }
    public bool Dpm { get; set; }
    public uint SCCLimit { get; set; }
    public bool EVSEIsThreePhase { get; set; }
    public string Address { get; set; }
    public DateTime Updated { get; set; }
    /// <summary>
    /// The only collection here and the only member CreateDeepCopy rebuilds; null is allowed and
    /// stays null in a copy.
    /// </summary>
    public IList<ScheduleDto> Schedules { get; set; }
    public bool WifiEnabled { get; set; }
    public string WifiSSID { get; set; }
    public bool ManagementOption { get; set; }
    public bool Scheduling { get; set; }
    public bool WiringTypeIsThreePhase { get; set; }
    public bool IsOcppMode { get; set; }
    public string OcppServer { get; set; }
    public string OcppId { get; set; }
    public bool Autoupdate { get; set; }
    public EVSEState EVSEState { get; set; }
    public int LastEnergy { get; set; }
    public TimeSpan LastTime { get; set; }
    public decimal LastPower { get; set; }
    public string LastUId { get; set; }
    public DateTime LastSessionId { get; set; }
    public EVSEState LastStatus { get; set; }
    public uint LastMaxInstallationCurrent { get; set; }
    public EVSEOperationgMode OperationgMode { get; set; }
    public uint MaxInstallationCurrent { get; set; }
    public bool IsMode2On { get; set; }
    public byte SlaveId { get; set; }
    public bool Active { get; set; }
    public AcPhaseLineId AcPhaseLineId1 { get; set; }
    public AcPhaseLineId AcPhaseLineId2 { get; set; }
    public AcPhaseLineId AcPhaseLineId3 { get; set; }
    public uint GridMaxCurrentL1 { get; set; }
    public uint GridMaxCurrentL2 { get; set; }
    public uint GridMaxCurrentL3 { get; set; }
    public DateTime? WarrantyExpiration { get; set; }
    public bool CanBeAutomaticallyUpdate { get; set; }
    public bool EcoModeEnabled { get; set; }
    public bool ThreePhaseAutoSwitchOn { get; set; }
    public DryContactModes DryContact { get; set; }
    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    public bool IsDynamicLoadManagementOn { get; set; }
    public int LastSupplyGridInstantCurrentL1 { get; set; }
    public int LastSupplyGridInstantCurrentL2 { get; set; }
    public int LastSupplyGridInstantCurrentL3 { get; set; }
    public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
    public EVSETypology EVSETypology { get; set; }
    public uint LocalMasterStaticAvailablePower { get; set; }
    public int? MaxRechargePower { get; set; }

    /// <summary>
    /// Every value is copied; the schedule list and its entries are new instances.
    /// </summary>
    public WallboxAttributeDto CreateDeepCopy()
    {
        // Value-type properties are now independent. The string properties share references, but
        // strings are immutable, so one copy cannot alter the other through them.
        var copy = (WallboxAttributeDto)MemberwiseClone();
        // The null-conditional keeps a null Schedules as null instead of throwing; an empty list
        // gives a new empty list.
        copy.Schedules = Schedules?.Select(x =>
        {
            var schedule = x.GetValues();
            // Day is set explicitly on the value GetValues returns, so each copied entry carries
            // its source entry's day.
            schedule.Day = x.Day;
            return schedule;
        }).ToList();
        return copy;
    }
}
