/*
 * Plain data carriers for a charging device, with no behavior of their own. DeviceContract holds
 * the full picture: identity, installation and grid settings, connectivity and OCPP options,
 * current EVSE state, and figures from the last recharge. RegisterDeviceContract holds the
 * settings needed at registration. Each of its properties has a counterpart in DeviceContract with
 * the same name and type. Identifiers, versions, timestamps, live readings and last-recharge
 * figures appear only in DeviceContract.
 */
using AutoMapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;

public class DeviceContract
{
    /// <summary>
    /// Nullable like the other strings in this class, and nothing here assigns it, so readers of a
    /// contract must allow for null.
    /// </summary>
    public string? Id { get; set; }
    public string? SerialNumber { get; set; }
    public string? WallboxType { get; set; }
    public string? DeviceProfileId { get; set; }
    public string? WallboxName { get; set; }
    
    public bool Arera { get; set; }
    public bool Autostart { get; set; }
    public bool Photovoltaic { get; set; }
    public bool SupplyGrid3F { get; set; }
    public uint SupplyGridMaxPower { get; set; }
    public string? HwVersion { get; set; }
    public string? ESP32 { get; set; }
    public string? StmVersion { get; set; }
    public bool Dpm { get; set; }
    /// <summary>
    /// The explicit zero, like the false initializers below, equals the type default, so an
    /// instance left unset already reads the same.
    /// </summary>
    public uint SCCLimit { get; set; } = 0;
    
    public bool EVSEIsThreePhase { get; set; }
    public string? Address { get; set; }
    /// <summary>
    /// Non-nullable, so an instance that never had it assigned reports DateTime.MinValue rather
    /// than an absent value; WarrantyExpiration below is nullable and can express absence.
    /// </summary>
    public DateTime Updated { get; set; }
    /// <summary>
    /// Null and an empty list are distinct states here, so callers iterating it need a null check.
    /// </summary>
    public IList<ScheduleDto>? Schedules { get; set; }
    
    public bool WifiEnabled { get; set; } = false;
    public string? WifiSSID { get; set; }
    public bool ManagementOption { get; set; } = false;
    public bool Scheduling { get; set; } = false;
    public bool WiringTypeIsThreePhase { get; set; } = false;

    public bool IsOcppMode { get; set; } = false;
    public string? OcppServer { get; set; }
    public string? OcppId { get; set; }
    public bool Autoupdate { get; set; } = false;
    public bool CanBeAutomaticallyUpdate { get; set; }
    
    /// <summary>
    /// Dynamic EVSE state
    /// </summary>
    public EVSEState EVSEState { get; set; }

    /// <summary>
    /// Last recharge total energy
    /// </summary>
    public int LastEnergy { get; set; }

    /// <summary>
    /// Last recharge duration
    /// </summary>
    public TimeSpan LastTime { get; set; }

    /// <summary>
    /// Last recharge power in KW
    /// </summary>
    public decimal LastPower { get; set; }

    /// <summary>
    /// Last used UID
    /// </summary>
    public string? LastUId { get; set; }

    /// <summary>
    /// Last recharge StartDateTime (UtcTime)
    /// </summary>
    public DateTime LastSessionId { get; set; }
    
    /// <summary>
    /// Uses the same enum as EVSEState above but is a separate property, so the two can differ when
    /// one is updated without the other.
    /// </summary>
    public EVSEState LastStatus { get; set; }
    
    public EVSEOperationgMode OperationgMode { get; set; }
    
    /// <summary>
    /// Pairs with MaxInstallationCurrent; both are unsigned, so neither can carry a negative value.
    /// </summary>
    public uint LastMaxInstallationCurrent  { get; set; }
    public uint MaxInstallationCurrent  { get; set; }
    public bool IsMode2On  { get; set; }
    public byte SlaveId  { get; set; }

    public bool Active { get; set; } = false;

    /// <summary>
    /// Each of the three phase lines carries its own AcPhaseLineId value, with one property per
    /// line rather than a collection.
    /// </summary>
    public AcPhaseLineId AcPhaseLineId1 { get; set; }
    
    public AcPhaseLineId AcPhaseLineId2 { get; set; }
    
    public AcPhaseLineId AcPhaseLineId3 { get; set; }

    /// <summary>
    /// The per-line grid limits are unsigned, whereas the LastSupplyGridInstantCurrent readings
    /// below are signed int and can hold negative values.
    /// </summary>
    public uint GridMaxCurrentL1 { get; set; }

    public uint GridMaxCurrentL2 { get; set; }

    public uint GridMaxCurrentL3 { get; set; }

    public DateTime? WarrantyExpiration { get; set; }
    
    public bool EcoModeEnabled { get; set; }
    public bool ThreePhaseAutoSwitchOn { get; set; }
    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    public DryContactModes DryContact { get; set; }
    public bool IsDynamicLoadManagementOn { get; set; }
    public int LastSupplyGridInstantCurrentL1 { get; set; }
    public int LastSupplyGridInstantCurrentL2 { get; set; }
    public int LastSupplyGridInstantCurrentL3 { get; set; }
    public uint LocalMasterStaticAvailablePower { get; set; }
    public int MaxRechargePower { get; set; }
}

/// <summary>
/// Carries no Id, Updated, version strings, live readings or last-recharge figures. None of its
/// properties has an initializer, but the bool and numeric defaults match DeviceContract's explicit
/// ones, so fresh instances of both agree on those values.
/// </summary>
public class RegisterDeviceContract
{
    public string? SerialNumber { get; set; }
    public string? DeviceProfileId { get; set; }
    public string? WallboxName { get; set; }
    public bool Arera { get; set; }
    public bool Autostart { get; set; }
    public bool Photovoltaic { get; set; }
    public bool SupplyGrid3F { get; set; }
    public uint SupplyGridMaxPower { get; set; }
    public bool Dpm { get; set; }
    public uint SCCLimit { get; set; }
    public bool EVSEIsThreePhase { get; set; }
    public IList<ScheduleDto>? Schedules { get; set; }
    public bool WifiEnabled { get; set; }
    public string? WifiSSID { get; set; }
    public bool ManagementOption { get; set; }
    public bool Scheduling { get; set; }
    public bool WiringTypeIsThreePhase { get; set; }
    public bool IsOcppMode { get; set; }
    public string? OcppServer { get; set; }
    public string? OcppId { get; set; }
    public bool Autoupdate { get; set; }
    public bool CanBeAutomaticallyUpdate { get; set; }
    
    /// <summary>
    /// Dynamic EVSE state
    /// </summary>
    public EVSEState EVSEState { get; set; }

    public EVSEOperationgMode OperationgMode { get; set; }
    public uint MaxInstallationCurrent  { get; set; }
    public bool IsMode2On  { get; set; }
    public byte SlaveId  { get; set; }

    public bool Active { get; set; }

    public AcPhaseLineId AcPhaseLineId1 { get; set; }
    public AcPhaseLineId AcPhaseLineId2 { get; set; }
    public AcPhaseLineId AcPhaseLineId3 { get; set; }

    public uint GridMaxCurrentL1 { get; set; } 

    public uint GridMaxCurrentL2 { get; set; } 

    public uint GridMaxCurrentL3 { get; set; } 
    
}
