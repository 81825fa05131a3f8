/*
 * Carries an RFID record's serial number, name, creating user, associated user and a numeric type.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class RFIDResponseContract
{
	public string SerialNumber { get; set; }
	public string Name { get; set; }
	public string CreateUser { get; set; }
	public string AssociatedUser { get; set; }
	public short Type { get; set; }
}
