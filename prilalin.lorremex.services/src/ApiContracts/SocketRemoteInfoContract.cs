/*
 * Combines a socket's remote status: an active flag, state codes, the current charge session,
 * battery info, next schedule info, a three-phase flag and three pause flags.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketRemoteInfoContract
{
	public bool Active { get; set; }
	/// <summary>
	/// State, suspension reason and system error are plain ints here rather than the enum types
	/// SocketContract uses, so they arrive as bare numbers.
	/// </summary>
	public int EvseState { get; set; }
	public int EvseSuspensionReason { get; set; }
	public int EvseSystemError { get; set; }
	public SocketChargeSessionResponseContract ChargeSession { get; set; }
	public StateofChargeResponseContract SmartTariffBatteryInfo { get; set; }
	public EcoScheduleInfoContract NextScheduleInfo { get; set; }
	public bool EvseIsThreePhase { get; set; }
	public bool IsPaused { get; set; }
	public bool IsScheduledPaused { get; set; }
	public bool IsSmartTariffPaused { get; set; }
}
