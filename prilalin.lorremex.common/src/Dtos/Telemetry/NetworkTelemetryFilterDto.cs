/*
 * Network-level telemetry filter. It adds wallbox and user lists, a user email and an
 * unauthenticated-transaction flag to the base time window.
 */
namespace prilalin.lorremex.common.Dtos.Telemetry;

public class NetworkTelemetryFilterDto : BaseTelemetryFilterDto
{
    public NetworkTelemetryFilterDto(
        string[] wallBoxes, string[] users, string userEmail, bool notAuthenticatedTransaction,
        long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] rfids) : base(chargesStartTs, chargesEndTs, limitPerPage, rfids)
    {
        WallBoxes = wallBoxes;
        Users = users;
        UserEmail = userEmail;
        NotAuthenticatedTransaction = notAuthenticatedTransaction;
    }

    public string[] WallBoxes { get; set; }

    public string[] Users { get; set; }

    public string UserEmail { get; set; }

    public bool NotAuthenticatedTransaction { get; set; }
}
