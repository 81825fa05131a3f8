/*
 * Adds no members to RpcContract, so its whole content is the inherited SerialNumber.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class ActiveSchedulingRpcContract : RpcContract
{
}
