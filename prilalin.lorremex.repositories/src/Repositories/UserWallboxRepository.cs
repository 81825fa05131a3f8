using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IUserWallboxRepository : IRepository<UserWallbox>
{
    /// <summary>
    /// Null when the user and the wallbox are not linked.
    /// </summary>
    Task<UserWallbox> GetRelationAsync(int userId, int wallboxId);

    /// <summary>
    /// Every link of a user, deleted ones included.
    /// </summary>
    Task<List<UserWallbox>> GetRelationFromAsync(int userId);
}

public class UserWallboxRepository : BaseRepository<UserWallbox>, IUserWallboxRepository
{
    public Task<UserWallbox> GetRelationAsync(int userId, int wallboxId) =>
        FirstWhereAsync("\"UserId\" = ? AND \"WallboxId\" = ?", userId, wallboxId);

    public Task<List<UserWallbox>> GetRelationFromAsync(int userId) =>
        WhereAsync("\"UserId\" = ?", userId);
}
