/*
 * Async access to the stored environment, whether a token exists, and the current user's email and
 * identity id.
 */
namespace prilalin.lorremex.services.Helpers;

public interface ISecureStorageHelper
{
    public Task<string> GetEnvironmentAsync();
    public Task SetEnvironmentAsync(string env);
    public Task<bool> ExistsToken();
    public Task<string> GetCurrentUserEmailAsync();
    public Task<string> GetCurrentUserIdentityIdAsync();
}
