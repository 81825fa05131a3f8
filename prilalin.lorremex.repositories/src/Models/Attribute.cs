using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// An edit not yet pushed to the backend: the JSON of the edited row, keyed by entity type
/// ("DEVICE" for a wallbox, "ASSET" for a user) and the local row id. It is deleted once the
/// backend has accepted the edit.
/// </summary>
public class Attribute : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string EntityType { get; set; }
    public int LocalEntityId { get; set; }
    public string EntityId { get; set; }
    public string Attributes { get; set; }
}
