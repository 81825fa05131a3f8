/*
 * Request naming a charging session to resume, with user and force flag.
 */
namespace vellevo.Protocol.Request;

public class ResumeChargingSessionRequest
{
    public bool ForceOperation { get; set; }

    public long SessionId { get; set; }

    public string UserId { get; set; }
}
