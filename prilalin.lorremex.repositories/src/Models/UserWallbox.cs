using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// Links a local user to a local wallbox; Deleted marks a removal not yet confirmed by the backend.
/// </summary>
public class UserWallbox : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public int UserId { get; set; }
    public int WallboxId { get; set; }
    public bool Favorite { get; set; }
    public bool Deleted { get; set; }
    public DateTime Updated { get; set; }
}
