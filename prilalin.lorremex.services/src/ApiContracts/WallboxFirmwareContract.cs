/*
 * Records a wallbox serial number with its firmware versions and last update time.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class WallboxFirmwareContract
{
	public string SerialNumber { get; set; }
	public DateTime Updated { get; set; }
	public string StmVersion { get; set; }
	public string EspVersion { get; set; }
}
