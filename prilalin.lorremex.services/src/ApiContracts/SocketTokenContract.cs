/*
 * Pairs a token string with a socket serial number.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketTokenContract
{
	public string Token { get; set; }
	public string SerialNumber { get; set; }
}
