/*
 * Two async user operations, each of which returns a bool.
 */
namespace prilalin.lorremex.services.OfflineServices;

public interface IUserBackgroundService
{
    Task<bool> InnerNormalizeUserAsync(string id, string email);
    Task<bool> CheckAndPutUserAttributesAsync(repositories.Models.User user);
}
