
/*
 * Master mode configuration response: the supply-grid phase connected to each of the EVSE lines L1
 * to L3, the external slave count, total grid power and per-line current limits, the three-phase
 * imbalance limit, and a dynamic load management flag.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class MasterModeConfigResponse : BaseResponse
{
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL1 { get; set; }
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL2 { get; set; }
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL3 { get; set; }
    public byte ExternalSlavesNum { get; set; }
    public uint GridTotalPower { get; set; }
    public uint GridMaxCurrentL1 { get; set; }
    public uint GridMaxCurrentL2 { get; set; }
    public uint GridMaxCurrentL3 { get; set; }
    public uint ThreePhaseGridMaxImbalance { get; set; }

    /// <summary>
    /// 0 - off, 1 - on.
    /// </summary>
    public bool IsDynamicLoadManagementOn { get; set; }
}
