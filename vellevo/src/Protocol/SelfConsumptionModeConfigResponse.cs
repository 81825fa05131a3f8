
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

/// <summary>
/// Holds the same fields as SelfConsumptionModeConfigRequest, so changes to one usually apply to
/// the other.
/// </summary>
public class SelfConsumptionModeConfigResponse : BaseResponse
{
    /// <summary>
    /// True - on, False - off.
    /// </summary>
    public bool SupplyGrid3F { get; set; }

    /// <summary>
    /// Photovoltaic inverter peak power in Watts.
    /// </summary>
    public uint PhotovoltaicPeakPower { get; set; }
}
