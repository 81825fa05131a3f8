
/*
 * Instantaneous per-phase currents: signed supply-grid values, so negative readings can be held,
 * and unsigned charging values.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class SupplyGridCurrentResponse : BaseResponse
{
    public int SupplyGridInstantCurrentL1 { get; set; }
    public int SupplyGridInstantCurrentL2 { get; set; }
    public int SupplyGridInstantCurrentL3 { get; set; }
    public uint ChargingCurrentInstantL1 { get; set; }
    public uint ChargingCurrentInstantL2 { get; set; }
    public uint ChargingCurrentInstantL3 { get; set; }
}
