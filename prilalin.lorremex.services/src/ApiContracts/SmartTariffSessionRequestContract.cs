/*
 * Carries a session id, a network uid and an initial charge percentage stored as a byte, which
 * allows 0 to 255.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SmartTariffSessionRequestContract
{
	public long SessionId { get; set; }
	public string NetworkUid { get; set; }
	public byte InitialChargePercentage { get; set; }
}
