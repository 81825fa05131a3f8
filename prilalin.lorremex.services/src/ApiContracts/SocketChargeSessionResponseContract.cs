/*
 * Describes a socket's charge session: delivered energy and instant power as decimals, start time,
 * elapsed charge time, the user, a three-phase flag, the session id and per-line currents.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketChargeSessionResponseContract
{
	public decimal DeliveredEnergyAsWattHour { get; set; }
	public decimal InstantPowerAsWatt { get; set; }
	public DateTime StartTime { get; set; }
	public TimeSpan ChargeTime { get; set; }
	public SocketChargeSessionUserContract User { get; set; }
	public bool CurrentlyChargingInThreePhase { get; set; }
	public long SessionId { get; set; }
	/// <summary>
	/// These currents are long, while SocketContract stores them as uint, so copying from it widens
	/// without loss.
	/// </summary>
	public long LastChargingCurrentInstantL1 { get; set; }
	public long LastChargingCurrentInstantL2 { get; set; }
	public long LastChargingCurrentInstantL3 { get; set; }
}
