/*
 * Wraps a single RegisterDeviceContract in the Device property.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class RegisterDeviceRequestContract
{
	public RegisterDeviceContract Device { get; set; }
}
