/*
 * Adds a serial number and an OCPP id to the empty socket patch base type.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchOcppSocketRequestContract : PatchSocketRequestContract
{
	public string SerialNumber { get; set; }
	public string OcppId { get; set; }
}
