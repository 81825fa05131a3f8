namespace prilalin.lorremex.repositories.Helpers;

/// <summary>
/// Cache keys that carry a culture or a network uid.
/// </summary>
public static class CacheKeyHelper
{
    public static string GetCountryCacheKey(string culture) => $"CountriesCache_{culture}";

    public static string GetEvsesInNetworkCacheKey(string networkUid) => $"EvsesInNetwork_{networkUid}";

    public static string GetMembersInNetworkCacheKey(string networkUid) => $"MembersInNetwork_{networkUid}";

    public static string GetRfidsInNetworkCacheKey(string networkUid) => $"RfidsInNetwork_{networkUid}";
}
