using prilalin.lorremex.common.BleModel;
using SQLite;

namespace prilalin.lorremex.repositories.Models.OfflineEditModels;

/// <summary>
/// Wallbox settings edited offline, waiting to be sent; Schedules is the JSON of the schedule list.
/// </summary>
public class WallboxToUpload : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string SerialNumber { get; set; }
    public uint SCCLimit { get; set; }
    public DryContactModes DryContact { get; set; }
    public bool Autostart { get; set; }
    public bool Scheduling { get; set; }
    public bool ThreePhaseAutoSwitchOn { get; set; }
    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    public DateTime Updated { get; set; }
    public string Schedules { get; set; }
}
