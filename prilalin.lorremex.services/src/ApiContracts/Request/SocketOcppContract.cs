/*
 * Maps one OCPP id to one socket serial number.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class SocketOcppContract
{
	public string OcppId { get; set; }
	public string SocketSerialNumber { get; set; }
}
