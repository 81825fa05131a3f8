/*
 * Base for the telemetry queries: a charge time window given as two long timestamps, an optional
 * page size, and RFID tags. The constructor only copies its arguments.
 */
namespace prilalin.lorremex.common.Dtos.Telemetry;

public class BaseTelemetryFilterDto
{
    public BaseTelemetryFilterDto(
       long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] rfids)
    {
        ChargesStartTs = chargesStartTs;
        ChargesEndTs = chargesEndTs;
        LimitPerPage = limitPerPage;
        Rfids = rfids;
    }

    public long ChargesStartTs { get; set; }

    public long ChargesEndTs { get; set; }

    public int? LimitPerPage { get; set; }

    public string[] Rfids { get; set; }
}
