/*
 * Describes a firmware update for one device: serial number, device profile, target Esp and Stm
 * versions, and whether it succeeded.
 */
namespace prilalin.lorremex.common.Dtos;
public class UpdateOtaDto
{
    /// <summary>
    /// The private constructor leaves Create as the only way to build an instance from outside.
    /// </summary>
    private UpdateOtaDto() { }
    /// <summary>
    /// Maps newEsp to EspVersion and newStm to StmVersion; IsSuccessfully is not set here and
    /// starts false.
    /// </summary>
    public static UpdateOtaDto Create(string serialNumber, DeviceProfileDto deviceProfileDto, string newEsp, string newStm)
    {
        return new UpdateOtaDto()
        {
            SerialNumber = serialNumber,
            DeviceProfile = deviceProfileDto,
            EspVersion = newEsp,
            StmVersion = newStm
        };
    }
    public string SerialNumber { get; set; }
    public string StmVersion { get; set; }
    public string EspVersion { get; set; }
    public bool IsSuccessfully { get; set; }
    public DeviceProfileDto DeviceProfile { get; set; }
}
