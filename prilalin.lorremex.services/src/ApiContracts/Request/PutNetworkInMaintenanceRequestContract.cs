/*
 * Names a network uid and a user email for a maintenance request.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PutNetworkInMaintenanceRequestContract
{
	public string NetworkUid { get; set; }
	public string UserEmail { get; set; }
}
