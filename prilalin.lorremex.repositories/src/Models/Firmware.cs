using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// A downloaded firmware package. Title is the device profile name followed by "_STM" or "_ESP",
/// ProfileType the device profile id; Bytes stays null until the package is downloaded and checked.
/// </summary>
public class Firmware : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string EntityId { get; set; }
    public string Title { get; set; }
    public string ProfileType { get; set; }
    public byte[] Bytes { get; set; }
    public string VersionNumber { get; set; }
    public string Checksum { get; set; }
}
