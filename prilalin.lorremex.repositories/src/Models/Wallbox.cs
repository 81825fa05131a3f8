/*
 * Maps one wallbox known locally to a row of the Wallbox table through sqlite-net, with every
 * attribute as its own flat column. Other tables refer to it: UserWallbox by the local Id, and
 * UpdateableFirmwares and the offline upload rows by SerialNumber. sqlite-net names each column
 * after its property, so renaming a property here leaves the column already stored on the device
 * behind.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// A wallbox known to this phone, with a flat copy of its attributes. Enum values that the BLE
/// protocol defines (operating mode, phase lines) are kept as their numbers; schedules are JSON.
/// </summary>
public class Wallbox : IAmAModel
{
    /// <summary>
    /// Null until the row is first inserted, when sqlite-net fills in the key that SQLite assigned;
    /// UserWallbox.WallboxId holds this local key, not EntityId.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string EntityId { get; set; }
    /// <summary>
    /// WallboxRepository looks wallboxes up by this value and returns only the first row when
    /// several share it.
    /// </summary>
    public string SerialNumber { get; set; }
    public string BleDeviceId { get; set; }
    public DateTime ConnectionDate { get; set; }
    public bool Deleted { get; set; }
    public string DeviceToken { get; set; }
    public string DeviceTokenSocket2 { get; set; }
    public string DeviceProfileId { get; set; }
    public string WallboxType { get; set; }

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
    /// <summary>
    /// WallboxToUpload queues offline edits of this value together with DryContact, Schedules and
    /// four of the flags, and its rows carry the SerialNumber rather than this row's Id.
    /// </summary>
    public uint SCCLimit { get; set; }
    public bool EVSEIsThreePhase { get; set; }
    public string Address { get; set; }
    public DateTime Updated { get; set; }
    public string Schedules { get; set; }
    public string SchedulesDTO { get; set; }
    public bool WifiEnabled { get; set; }
    public string WifiSSID { get; set; }
    public bool ManagementOption { get; set; }
    public bool Scheduling { get; set; }
    public bool WiringTypeIsThreePhase { get; set; }
    public bool IsOcppMode { get; set; }
    public string OcppServer { get; set; }
    public string OcppId { get; set; }
    public bool Autoupdate { get; set; }
    public int OperationgMode { get; set; }
    public uint MaxInstallationCurrent { get; set; }
    public bool IsMode2On { get; set; }
    public byte SlaveId { get; set; }
    public int AcPhaseLineId1 { get; set; }
    public int AcPhaseLineId2 { get; set; }
    public int AcPhaseLineId3 { get; set; }
    public uint GridMaxCurrentL1 { get; set; }
    public uint GridMaxCurrentL2 { get; set; }
    public uint GridMaxCurrentL3 { get; set; }
    public DateTime? WarrantyExpiration { get; set; }
    /// <summary>
    /// On the DTO side, DisableAutomaticUpdateIfOcppEnabled clears the flag of the same name
    /// whenever IsOcppMode is set.
    /// </summary>
    public bool CanBeAutomaticallyUpdate { get; set; }
    public bool EcoModeEnabled { get; set; }
    public bool ThreePhaseAutoSwitchOn { get; set; }
    public DryContactModes DryContact { get; set; }
    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    public bool IsDynamicLoadManagementOn { get; set; }
    public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
    public EVSETypology EVSETypology { get; set; }
    public uint LocalMasterStaticAvailablePower { get; set; }
    /// <summary>
    /// Nullable, like WarrantyExpiration, so an unknown value is stored as NULL instead of zero.
    /// </summary>
    public int? MaxRechargePower { get; set; }
}
