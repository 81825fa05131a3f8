using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// One acceptance of the privacy notice, by a user for one app version.
/// </summary>
public class Privacy : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Email { get; set; }
    public DateTime AcceptanceDate { get; set; }
    public string AppVersion { get; set; }
}
