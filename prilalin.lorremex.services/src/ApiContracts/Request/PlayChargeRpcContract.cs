/*
 * Declares no members and, unlike ActiveSchedulingRpcContract, does not derive from RpcContract.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PlayChargeRpcContract
{
}
