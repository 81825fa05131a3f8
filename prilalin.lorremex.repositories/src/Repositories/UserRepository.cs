using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IUserRepository : IRepository<User>
{
    /// <summary>
    /// Null when no local user has that identity id.
    /// </summary>
    Task<User> GetUserByIdentityIdAsync(string identityId);

    /// <summary>
    /// Null when no local user has that email; the case of the email is ignored.
    /// </summary>
    Task<User> FindUserByEmailAsync(string email);
}

public class UserRepository : BaseRepository<User>, IUserRepository
{
    public Task<User> GetUserByIdentityIdAsync(string identityId) =>
        FirstWhereAsync("\"IdentityId\" = ?", identityId);

    public Task<User> FindUserByEmailAsync(string email) =>
        FirstWhereAsync("\"Email\" = ? COLLATE NOCASE", email);
}
