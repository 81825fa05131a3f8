/*
 * Base request that carries only a serial number; ActiveSchedulingRpcContract inherits it.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class RpcContract
{
	public string SerialNumber { get; set; }
}
