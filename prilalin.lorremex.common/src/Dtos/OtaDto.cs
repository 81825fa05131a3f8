/*
 * Pairs a device profile with its ESP and STM version strings.
 */
namespace prilalin.lorremex.common.Dtos;

public class OtaDto
{
    public string DeviceProfile { get; set; } = default!;
    public string VersionEsp { get; set; } = default!;
    public string VersionStm { get; set; } = default!;
}
