/*
 * A stored device profile; EntityId is a text id kept apart from the local SQLite Id.
 */
using SQLite;

namespace prilalin.lorremex.repositories.Models;

public class DeviceProfile : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string EntityId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}
