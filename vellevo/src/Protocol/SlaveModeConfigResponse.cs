
/*
 * Slave mode configuration response: the supply-grid phase connected to each EVSE line, plus this
 * slave's numeric identifier.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class SlaveModeConfigResponse : BaseResponse
{
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL1 { get; set; }
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL2 { get; set; }
    public ACPhaseLineID SupplyGridPhaseConnectedToEVSEL3 { get; set; }
    public byte SlaveID { get; set; }
}
