using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// The app version that last migrated the database. The table name "Migration" is read by name.
/// </summary>
public class Migration : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Version { get; set; }
}
