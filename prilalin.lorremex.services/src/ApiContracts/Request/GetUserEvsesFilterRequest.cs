/*
 * Lists EVSE filter criteria, each of them nullable or a reference, so any criterion can be left
 * unset.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.services.ApiContracts.Request;

public class GetUserEvsesFilterRequest
{
	public IEnumerable<string> SerialNumbers { get; set; }
	public string NetworkName { get; set; }
	/// <summary>
	/// Nullable, so null means no status filter rather than the enum's default state.
	/// </summary>
	public EVSEState? Status { get; set; }
	public bool? WifiEnabled { get; set; }
	public string DeviceProfileName { get; set; }
}
