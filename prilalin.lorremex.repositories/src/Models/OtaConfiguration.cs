using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// Each list is kept as one comma-separated string.
/// </summary>
public class OtaConfiguration : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string LinuxProfiles { get; set; }
    public string ObsoleteOtas { get; set; }
    public string CommandCompatibilities { get; set; }
}
