/*
 * Carries a serial number, an EVSE name and an automatic-update flag for EVSE registration.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class RegisterEvseRequestContract
{
	public string SerialNumber { get; set; }
	public string EvseName { get; set; }
	public bool CanBeAutomaticallyUpdate { get; set; }
}
