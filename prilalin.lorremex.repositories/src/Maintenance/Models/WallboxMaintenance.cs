/*
 * A SQLite row for each wallbox in a network under maintenance. Each public property maps to a
 * column of the same name, so RecreateTableWithData sees a renamed property as a new column and
 * does not carry its stored values over.
 */
using prilalin.lorremex.repositories.Models;
using SQLite;

namespace prilalin.lorremex.repositories.Maintenance.Models;

/// <summary>
/// A wallbox of a network under maintenance, with the attributes edited offline. IsNew marks a
/// wallbox to pair rather than update; Schedules is JSON.
/// </summary>
public class WallboxMaintenance : IAmAModel
{
    /// <summary>
    /// Null until the row is inserted, when SQLite gives it.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    /// <summary>
    /// Local Id of the owning NetworkMaintenance row, not its backend AssetId.
    /// </summary>
    public int NetworkMaintenanceId { get; set; }
    public string SerialNumber { get; set; }
    public bool IsNew { get; set; }
    public bool UpdateNeeded { get; set; }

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
    /// <summary>
    /// Read back with ScheduleExtension.GetSchedule, which turns empty or null text into an empty
    /// list.
    /// </summary>
    public string Schedules { get; set; }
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
    public byte SlaveId { get; set; }
    public int AcPhaseLineId1 { get; set; }
    public int AcPhaseLineId2 { get; set; }
    public int AcPhaseLineId3 { get; set; }
    public uint GridMaxCurrentL1 { get; set; }
    public uint GridMaxCurrentL2 { get; set; }
    public uint GridMaxCurrentL3 { get; set; }
    public bool CanBeAutomaticallyUpdate { get; set; }
    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    public bool IsDynamicLoadManagementOn { get; set; }
    public uint LocalMasterStaticAvailablePower { get; set; }
    /// <summary>
    /// Unlike the other numeric columns, it can hold NULL, which reads back as null rather than 0.
    /// </summary>
    public int? MaxRechargePower { get; set; }
}
