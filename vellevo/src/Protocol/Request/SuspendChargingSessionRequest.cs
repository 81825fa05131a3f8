/*
 * Request naming a charging session to suspend, with user and force flag.
 */
namespace vellevo.Protocol.Request;

public class SuspendChargingSessionRequest
{
    public bool ForceOperation { get; set; }

    public long SessionId { get; set; }

    public string UserId { get; set; }
}
