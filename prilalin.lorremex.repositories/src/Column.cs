namespace prilalin.lorremex.repositories;

/// <summary>
/// One row of PRAGMA table_info: a column name and its declared type as stored in the database.
/// </summary>
public class Column
{
    public string Name { get; set; }
    public string Type { get; set; }
}
