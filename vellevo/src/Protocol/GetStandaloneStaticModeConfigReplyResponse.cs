
/*
 * Response carrying a single unsigned SCC limit value.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class GetStandaloneStaticModeConfigReplyResponse : BaseResponse
{
    public uint SCCLimit { get; set; }
}
