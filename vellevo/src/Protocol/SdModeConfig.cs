
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

/// <summary>
/// A response type despite its name, since it derives from BaseResponse.
/// </summary>
public class SdModeConfig : BaseResponse
{
    /// <summary>
    /// True - on, False - off.
    /// </summary>
    public bool Dpm { get; set; }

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

    /// <summary>
    /// Supply grid current limit in Amperes.
    /// </summary>
    public uint SCCLimit { get; set; }
}
