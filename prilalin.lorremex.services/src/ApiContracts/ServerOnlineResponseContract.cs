/*
 * Reports a single IsOnline flag.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class ServerOnlineResponseContract
{
	public bool IsOnline { get; set; }
}
