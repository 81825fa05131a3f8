using prilalin.lorremex.repositories.Models;
using SQLite;

namespace prilalin.lorremex.repositories.Maintenance.Models;

/// <summary>
/// Firmware (STM) and software (ESP) versions chosen for a wallbox during maintenance.
/// </summary>
public class WallboxVersionMaintenance : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string SerialNumber { get; set; }
    public string DeviceProfileId { get; set; }
    public string AssignedFirmwareVersion { get; set; }
    public string AssignedSoftwareVersion { get; set; }
}
