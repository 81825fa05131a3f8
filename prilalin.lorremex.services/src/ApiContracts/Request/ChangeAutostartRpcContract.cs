/*
 * Wraps a single Autostart flag as an RPC payload.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class ChangeAutostartRpcContract
{
	public bool Autostart { get; set; }
}
