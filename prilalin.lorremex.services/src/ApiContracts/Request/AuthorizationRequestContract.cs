/*
 * Bundles a serial number, a client-supplied local time stored as a long, and a CheckActive flag.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class AuthorizationRequestContract
{
	public string SerialNumber { get; set; }
	public long ClientLocalTime { get; set; }
	public bool CheckActive { get; set; }
}
