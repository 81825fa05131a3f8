/*
 * Holds an app version string together with popup information.
 */
namespace prilalin.lorremex.common.Dtos;

public class AppConfigurationDto
{
    public string AppVersion { get; set; }
    public PopupInfoDto PopupInfo { get; set; }
}
