using SQLite;

namespace prilalin.lorremex.repositories.Models.OfflineEditModels;

/// <summary>
/// Firmware versions read from a wallbox while offline, waiting to be sent.
/// </summary>
public class WallboxFirmwareToUpload : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string SerialNumber { get; set; }
    public string EspVersion { get; set; }
    public string StmVersion { get; set; }
    public DateTime Updated { get; set; }
}
