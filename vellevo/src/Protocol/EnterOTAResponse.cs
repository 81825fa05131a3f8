/*
 * Reply to entering OTA, holding a state code; 0xff is reserved for Unknown, and unlike most
 * replies it has no BaseResponse status.
 */
namespace vellevo.Protocol
{
    public class EnterOTAResponse
    {
        public EnterOTAState State { get; set; }
        public enum EnterOTAState
        {
            OK = 1,
            Charging = 2,
            Running = 3,
            Unknown = 0xff
        }
    }
}
