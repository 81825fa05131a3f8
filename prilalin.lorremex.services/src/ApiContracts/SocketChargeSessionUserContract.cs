/*
 * Identifies the user and the RFID behind a charge session by id, email, name and RFID name and
 * serial number.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketChargeSessionUserContract
{
	public string UserId { get; set; }
	public string UserEmail { get; set; }
	public string UserName { get; set; }
	public string UserSurname { get; set; }
	public string RfidName { get; set; }
	public string RfidSerialNumber { get; set; }
}
