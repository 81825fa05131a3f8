/*
 * String key-value settings, with a default value supplied by the caller on reads.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface IPreferences
{
    void Set(string key, string value);
    string Get(string key, string defaultValue);
}
