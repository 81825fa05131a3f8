/*
 * Reply holding the start time of a charging session, beside the shared status.
 */
namespace vellevo.Protocol;

public class GetChargeSessionStartTimeResponse : BaseResponse
{ 
    public DateTime sessionStartTime { get; set; }
}
