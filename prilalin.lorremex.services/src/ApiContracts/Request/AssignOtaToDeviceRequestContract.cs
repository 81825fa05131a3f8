/*
 * Holds two firmware version strings and an AutoUpdate flag for an OTA assignment request.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class AssignOtaToDeviceRequestContract
{
	public string VersionStm { get; set; }
	public string VersionEsp { get; set; }
	public bool AutoUpdate { get; set; }
}
