namespace prilalin.lorremex.Features.Network.Configurations;

/// <summary>
/// Asynchronous test over a sequence, as ChargingProgrammingViewModel uses it for the wallboxes.
/// </summary>
internal static class AsyncEnumerableExtensions
{
    /// <summary>
    /// True when every item passes; the items are tested one after the other and the test stops
    /// at the first that fails. An empty sequence gives true.
    /// </summary>
    public static async Task<bool> AllAsync<T>(this IEnumerable<T> source, Func<T, Task<bool>> predicate)
    {
        foreach (var item in source)
        {
            if (!await predicate(item))
            {
                return false;
            }
        }

        return true;
    }
}
