
/*
 * Response carrying one unsigned available-power value for local master static mode.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class LocalMasterStaticModeConfigResponse : BaseResponse
{
    public uint LocalMasterStaticAvailablePower { get; set; }
}
