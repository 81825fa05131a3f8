/*
 * Implements ISocket as a flat record of a socket's identity and its last reported readings:
 * energy, power, time, session id, state, suspension reason, system error and per-phase instant
 * currents. IsPrimary is the flag UrbanDto reads to pick its primary and secondary sockets, and
 * EVSEIsThreePhase tells whether the three phase currents apply.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Dtos;

public class SocketDto : ISocket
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
    public uint LastChargingCurrentInstantL1 { get; set; }
    public uint LastChargingCurrentInstantL2 { get; set; }
    public uint LastChargingCurrentInstantL3 { get; set; }
    public EVSEChargeSuspReason LastEVSESuspensionReason { get; set; }
    public EVSESystemErrors LastEVSESystemError { get; set; }
    public long EcoChargeManuallyPaused { get; set; }
    /// <summary>
    /// UrbanDto.PrimarySocket and SecondarySocket each need exactly one socket on their side of
    /// this flag.
    /// </summary>
    public bool IsPrimary { get; set; }

}
