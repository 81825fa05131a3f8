/*
 * Reply with server-link and hardware versions, both semantic; ToString prints hardware first,
 * then the server link.
 */
using Semver;


namespace vellevo.Protocol;

public class GetServerLinkReplyResponse : BaseResponse
{
    public SemVersion ServerLink { get; set; }
    public SemVersion HardwareVersion { get; set; }

    public override string ToString() =>
    $"{nameof(HardwareVersion)}: {HardwareVersion}, {nameof(ServerLink)}: {ServerLink}";
}
