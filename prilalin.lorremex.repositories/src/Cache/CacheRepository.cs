using System.Text.Json;
using System.Text.Json.Serialization;

namespace prilalin.lorremex.repositories.Cache;

/// <summary>
/// Keeps each value in memory and as a JSON file under &lt;folder&gt;/cache/&lt;scope&gt;/, so a
/// restarted app reads back what was stored. The scope is kept in &lt;folder&gt;/cache/scope; before
/// one is set, values go to the "default" scope.
/// </summary>
public class CacheRepository : ICacheRepository
{
    private const string DefaultScope = "default";
    private const string ScopeFileName = "scope";

    private static readonly JsonSerializerOptions Options = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        Converters = { new InterfaceValueConverterFactory() }
    };

    private readonly object _lock = new();
    private readonly Dictionary<string, object> _values = new();
    private readonly string _root;
    private string _scope;

    public CacheRepository(string folder)
    {
        _root = Path.Combine(folder, "cache");
        var scopeFile = Path.Combine(_root, ScopeFileName);
        if (File.Exists(scopeFile))
        {
            var scope = File.ReadAllText(scopeFile).Trim();
            _scope = scope.Length > 0 ? scope : null;
        }
    }

    public void Add<T>(string key, T value)
    {
        lock (_lock)
        {
            _values[key] = value;
            Save(key, value);
        }
    }

    public T Get<T>(string key)
    {
        lock (_lock)
        {
            if (_values.TryGetValue(key, out var stored) && stored is T value)
            {
                return value;
            }

            var path = PathOf(key);
            if (!File.Exists(path))
            {
                return default;
            }

            try
            {
                var read = JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options);
                _values[key] = read;
                return read;
            }
            catch (Exception e) when (e is JsonException or NotSupportedException or IOException)
            {
                return default;
            }
        }
    }

    public Task<T> GetAsync<T>(string key) => Task.FromResult(Get<T>(key));

    public bool ScopeExists()
    {
        lock (_lock)
        {
            return _scope is not null;
        }
    }

    /// <summary>
    /// The values stored so far in this run are written to the new scope as well.
    /// </summary>
    public void SetScope(string scope)
    {
        lock (_lock)
        {
            _scope = string.IsNullOrWhiteSpace(scope) ? null : scope.Trim();
            Directory.CreateDirectory(_root);
            File.WriteAllText(Path.Combine(_root, ScopeFileName), _scope ?? string.Empty);
            foreach (var (key, value) in _values)
            {
                Save(key, value);
            }
        }
    }

    private void Save(string key, object value)
    {
        var path = PathOf(key);
        try
        {
            var json = JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var temp = path + ".tmp";
            File.WriteAllText(temp, json);
            File.Move(temp, path, true);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException or InvalidOperationException
                                       or IOException or UnauthorizedAccessException)
        {
            // Not storable: it stays in memory only, and an older file must not come back.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    private string PathOf(string key) =>
        Path.Combine(_root, SafeName(_scope ?? DefaultScope), SafeName(key) + ".json");

    private static string SafeName(string name) =>
        string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
}
