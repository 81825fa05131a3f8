/*
 * Pairs EVSE pairing attributes with network pairing attributes for one pairing request.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PairEvseToNetworkRequestContract
{
	/// <summary>
	/// The only constructor takes both attribute groups, so every instance is built with both
	/// passed in, though the setters can still replace them later.
	/// </summary>
	public PairEvseToNetworkRequestContract(PairEvseContract evsePairingAttributes, PairNetworkContract networkPairingAttributes)
	{
		EvsePairingAttributes = evsePairingAttributes;
		NetworkPairingAttributes = networkPairingAttributes;
	}

	public PairEvseContract EvsePairingAttributes { get; set; }
	public PairNetworkContract NetworkPairingAttributes { get; set; }
}
