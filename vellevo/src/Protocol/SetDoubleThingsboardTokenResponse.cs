
/*
 * Response with no members beyond those inherited from BaseResponse.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol
{
    public class SetDoubleThingsboardTokenResponse : BaseResponse { }
}
