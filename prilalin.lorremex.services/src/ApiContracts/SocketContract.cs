/*
 * Holds one socket's identity, device token and OCPP id together with its last reported energy,
 * time, power, session, state, operation mode, per-line currents, suspension reason and system
 * error.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.services.ApiContracts;

public class SocketContract
{
	public string Id { get; set; }
	public string SerialNumber { get; set; }
	public string DeviceToken { get; set; }
	public bool EVSEIsThreePhase { get; set; }
	public int LastEnergy { get; set; }
	public string OcppId { get; set; }
	public TimeSpan LastTime { get; set; }
	public decimal LastPower { get; set; }
	public string LastUId { get; set; }
	public DateTime LastSessionIdDateTime { get; set; }
	public long LastSessionId { get; set; }
	public EVSEState LastStatus { get; set; }

	public EVSEOperationgMode OperationMode { get; set; }

	/// <summary>
	/// Unsigned per-line currents; SocketChargeSessionResponseContract holds the same readings as
	/// long.
	/// </summary>
	public uint LastChargingCurrentInstantL1 { get; set; }

	public uint LastChargingCurrentInstantL2 { get; set; }

	public uint LastChargingCurrentInstantL3 { get; set; }

	public EVSEChargeSuspReason LastEVSESuspensionReason { get; set; }

	public EVSESystemErrors LastEVSESystemError { get; set; }

	public long EcoChargeManuallyPaused { get; set; }
	
	public bool IsPrimary { get; set; }
}
