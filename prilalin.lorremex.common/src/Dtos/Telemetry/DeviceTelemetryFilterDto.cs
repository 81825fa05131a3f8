/*
 * Device-level telemetry filter that adds user IDs, a user email and a flag for unauthenticated
 * transactions.
 */
namespace prilalin.lorremex.common.Dtos.Telemetry;

public class DeviceTelemetryFilterDto : BaseTelemetryFilterDto
{
    /// <summary>
    /// The last four arguments go to the base, in the same order the base constructor takes them.
    /// </summary>
    public DeviceTelemetryFilterDto(
        string[] users, string userEmail, bool notAuthenticatedTransaction,
        long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] rfids) : base(chargesStartTs, chargesEndTs, limitPerPage, rfids)
    {
        Users = users;
        UserEmail = userEmail;
        NotAuthenticatedTransaction = notAuthenticatedTransaction;
    }

    public string[] Users { get; set; }

    public string UserEmail { get; set; }

    public bool NotAuthenticatedTransaction { get; set; }
}
