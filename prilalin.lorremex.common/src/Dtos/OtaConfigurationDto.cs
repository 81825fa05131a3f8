/*
 * Holds optional OTA, command-compatibility and Linux profile arrays, each null until set, plus a
 * key constant.
 */
namespace prilalin.lorremex.common.Dtos;

public class OtaConfigurationDto
{
    public const string ObsolateOtasKey = "ObsoleteOtas";
    public OtaDto[]? Otas { get; set; }
    public CommandsCompatibilityDto[]? CommandCompatibilities { get; set; }
    public string[]? LinuxProfiles { get; set; } = null;


}
