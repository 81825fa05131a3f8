/*
 * Holds a toggle flag and a client local time stored as a long.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class ToggleEcoModeRequestContract
{
	public bool Toggle { get; set; }
	public long ClientLocalTime { get; set; }
}
