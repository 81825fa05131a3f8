/*
 * Holds per-socket OCPP ids, an on/off flag and a link for an OCPP RPC.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class OcppRpcContract
{
	public List<SocketOcppContract> SocketConfigs { get; set; }
	public bool OcppOn { get; set; }	
	public string OcppLink { get; set; }
}
