/*
 * Adds the OCPP mode flag, the OCPP server and per-socket OCPP patches to the empty EVSE patch
 * base type.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchEvseOcppRequestContract: PatchEvseRequestContract
{
	public bool IsOcppMode { get; set; }
	public string OcppServer { get; set; }
	public IEnumerable<PatchOcppSocketRequestContract> Sockets { get; set; }

}
