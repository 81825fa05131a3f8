/*
 * Async string reads and writes by key, plus a synchronous Remove call.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface ISecureStorage
{
    Task<string> GetAsync(string key);
    Task SetAsync(string key, string value);
    bool Remove(string key);
}
