/*
 * Declares no members and does not derive from RpcContract.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class StopChargeRpcContract
{
}
