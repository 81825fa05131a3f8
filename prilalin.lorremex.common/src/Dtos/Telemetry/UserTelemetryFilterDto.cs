/*
 * User-level telemetry filter that adds a list of wallboxes to the base criteria.
 */
namespace prilalin.lorremex.common.Dtos.Telemetry;

public class UserTelemetryFilterDto : BaseTelemetryFilterDto
{
    public UserTelemetryFilterDto(
        string[] wallBoxes,
        long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] rfids) : base(chargesStartTs, chargesEndTs, limitPerPage, rfids)
    {
        WallBoxes = wallBoxes;
    }

    public string[] WallBoxes { get; set; }
}
