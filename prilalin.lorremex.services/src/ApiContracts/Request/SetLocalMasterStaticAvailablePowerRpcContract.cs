/*
 * Wraps a single signed int for the local master static available power.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class SetLocalMasterStaticAvailablePowerRpcContract
{
	public int LocalMasterStaticAvailablePower { get; set; }
}
