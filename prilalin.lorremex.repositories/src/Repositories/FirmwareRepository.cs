using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IFirmwareRepository : IRepository<Firmware>
{
    /// <summary>
    /// The STM package of a device profile in that version, or null.
    /// </summary>
    Task<Firmware> GetFirmwareAsync(string deviceProfileName, string deviceProfileId, string version);

    /// <summary>
    /// The ESP32 package of a device profile in that version, or null.
    /// </summary>
    Task<Firmware> GetSoftwareAsync(string deviceProfileName, string deviceProfileId, string version);
}

/// <summary>
/// A package is told apart by its Title: the device profile name followed by "_STM" or "_ESP".
/// </summary>
public class FirmwareRepository : BaseRepository<Firmware>, IFirmwareRepository
{
    public Task<Firmware> GetFirmwareAsync(string deviceProfileName, string deviceProfileId, string version) =>
        GetPackageAsync($"{deviceProfileName}_STM", deviceProfileId, version);

    public Task<Firmware> GetSoftwareAsync(string deviceProfileName, string deviceProfileId, string version) =>
        GetPackageAsync($"{deviceProfileName}_ESP", deviceProfileId, version);

    /// <summary>
    /// A row whose package was downloaded wins over one still without bytes, then the newest.
    /// </summary>
    private Task<Firmware> GetPackageAsync(string title, string deviceProfileId, string version) =>
        Connection.FindWithQueryAsync<Firmware>(
            "SELECT * FROM \"Firmware\" WHERE \"Title\" = ? COLLATE NOCASE AND \"ProfileType\" = ? AND \"VersionNumber\" = ? " +
            "ORDER BY (\"Bytes\" IS NOT NULL AND length(\"Bytes\") > 0) DESC, \"Id\" DESC LIMIT 1",
            title, deviceProfileId, version);
}
