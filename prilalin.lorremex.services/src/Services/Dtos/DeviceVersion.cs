/*
 * Carries a device's identity together with its actual and assigned Stm and Esp32 versions; only
 * the version strings are nullable, and the assigned sizes are unsigned.
 */
namespace prilalin.lorremex.services.Services.Dtos;

internal class DeviceVersion
{
    public string Id { get; set; }
    public string DeviceProfileId { get; set; }
    public string SerialNumber { get; set; }
    public string DeviceName { get; set; }
    public string? ActualStmVersion { get; set; }
    public string? ActualEsp32Version { get; set; }
    public string? AssignedStmVersion { get; set; }
    public uint AssignedStmSize { get; set; }
    public string? AssignedEsp32Version { get; set; }
    public uint AssignedEsp32Size { get; set; }
    
}
