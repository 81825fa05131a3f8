/*
 * Adds an update time and two firmware versions to the EVSE patch base type.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchEvseOtaRequestContract : PatchEvseRequestContract
{
	public DateTime Updated { get; set; }
	public string StmVersion { get; set; }
	public string EspVersion { get; set; }
}
