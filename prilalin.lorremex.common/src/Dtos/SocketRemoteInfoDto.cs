/*
 * Gathers a socket's remote status in one object: charger state, suspension reason, system error,
 * Wi-Fi state, the current charge session, smart tariff battery percentages and the next eco
 * schedule.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos;

public class SocketRemoteInfoDto
{
    public EVSEState EvseState { get; set; }
    public EVSEChargeSuspReason EVSESuspensionReason { get; set; }
    public EVSESystemErrors EVSESystemError { get; set; }
    public WifiState WifiState { get; set; }
    public ChargeSessionDto ChargeSessionDto { get; set; }
    public StateOfChargeResponseDto SmartTariffBatteryInfo { get; set; }
    /// <summary>
    /// These pause flags and IsPaused are separate booleans; nothing here keeps them consistent
    /// with each other.
    /// </summary>
    public bool IsScheduledPaused { get; set; }
    public bool IsSmartTariffPaused { get; set; }
    public EcoScheduleInfoDto NextScheduleInfo { get; set; }
    public bool Active { get; set; }
    public bool IsPaused { get; set; }
    public bool EvseIsThreePhase { get; set; }
}
