using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IMigrationRepository : IRepository<Migration>
{
    /// <summary>
    /// The latest migration record, or null when there is none.
    /// </summary>
    Task<Migration> GetLast();
}

public class MigrationRepository : BaseRepository<Migration>, IMigrationRepository
{
    public Task<Migration> GetLast() =>
        Connection.FindWithQueryAsync<Migration>("SELECT * FROM \"Migration\" ORDER BY \"Id\" DESC LIMIT 1");
}
