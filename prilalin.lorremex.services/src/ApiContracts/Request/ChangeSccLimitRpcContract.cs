/*
 * Wraps one SccLimit value, which is unsigned and so cannot be negative.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class ChangeSccLimitRpcContract
{
	public uint SccLimit { get; set; }
}
