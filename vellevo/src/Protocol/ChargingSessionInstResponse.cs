/*
 * Reply carrying instantaneous charge power plus the session's charge time and charged energy.
 */
namespace vellevo.Protocol;

public class ChargingSessionInstResponse : BaseResponse
{
    public UInt16 InstChargePower { get; set; }
    public UInt32 ChargeTime { get; set; }
    public UInt32 ChargeEnergy { get; set; }

}
