namespace prilalin.lorremex.common.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// Any that answers false for a null sequence instead of throwing.
    /// </summary>
    public static bool SafeAny<T>(this IEnumerable<T> source) =>
        source != null && source.Any();

    public static bool SafeAny<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
        source != null && source.Any(predicate);
}
