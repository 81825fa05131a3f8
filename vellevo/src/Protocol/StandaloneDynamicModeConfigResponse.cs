
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

/// <summary>
/// Resembles SdModeConfig but has no Dpm or SCCLimit.
/// </summary>
public class StandaloneDynamicModeConfigResponse : BaseResponse
{
    /// <summary>
    /// True - on, False - off.
    /// </summary>
    public bool Photovoltaic { get; set; }

    /// <summary>
    /// True - on, False - off.
    /// </summary>
    public bool SupplyGrid3F { get; set; }

    /// <summary>
    /// Supply grid max power in Watts.
    /// </summary>
    public uint SupplyGridMaxPower { get; set; }
}
