namespace vellevo.Protocol.Request;

/// <summary>
/// Request counterpart of SelfConsumptionModeConfigResponse.
/// </summary>
public class SelfConsumptionModeConfigRequest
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
