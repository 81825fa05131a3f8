namespace prilalin.lorremex.repositories.Cache;

/// <summary>
/// What the app shows when offline: values by key, kept per scope (the signed-in user's email)
/// and kept across restarts.
/// </summary>
public interface ICacheRepository
{
    void Add<T>(string key, T value);

    /// <summary>
    /// Default (null) when nothing was stored under the key.
    /// </summary>
    T Get<T>(string key);

    Task<T> GetAsync<T>(string key);

    bool ScopeExists();
    void SetScope(string scope);
}
