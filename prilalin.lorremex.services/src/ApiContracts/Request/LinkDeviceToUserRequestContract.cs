/*
 * Carries one serial number, which the only constructor sets.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class LinkDeviceToUserRequestContract
{
	public string SerialNumber { get; set; }

	public LinkDeviceToUserRequestContract(string serialNumber)
	{
		SerialNumber = serialNumber;
	}
}
