using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// A wallbox whose assigned firmware differs from the one it runs.
/// </summary>
public class UpdateableFirmwares : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string DeviceProfileId { get; set; }
    public string SerialNumber { get; set; }
    public string WallboxName { get; set; }
    public string ActualStmVersion { get; set; }
    public string ActualEsp32Version { get; set; }
    public string AssignedStmVersion { get; set; }
    public uint AssignedStmSize { get; set; }
    public string AssignedEsp32Version { get; set; }
    public uint AssignedEsp32Size { get; set; }
}
