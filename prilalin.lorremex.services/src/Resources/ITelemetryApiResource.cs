/*
 * Reads charge sessions and transactions for an EVSE, a network or a user.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using ApiContracts.Request;

public interface ITelemetryApiResource
{
    Task<IEnumerable<ChargeSessionContract>> GetEvseRechargeSessionsDetails(string serialNumber, long sessionId);
    /// <summary>
    /// Start and end are long timestamps. limitPerPage and notAuthenticatedTransaction can be null,
    /// and users and rfids are string arrays.
    /// </summary>
    Task<IEnumerable<ChargesTransactionContract>> GetEvseRechargeSessions(string serialNumber, long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] users, string[] rfids, bool? notAuthenticatedTransaction);
    Task<IEnumerable<ChargesTransactionContract>> GetNetworkChargesTransactions(string networkUid, long chargesStartTs, long chargesEndTs, int? limitPerPage);
    Task<IEnumerable<ChargesTransactionContract>> GetUserChargesTransactions(string userEmail, long chargesStartTs, long chargesEndTs, int? limitPerPage);
    /// <summary>
    /// The filtered variants carry their criteria in a request contract instead of separate
    /// arguments. The user variant takes UserTelemetryFilterRequestContract, which adds WallBoxes
    /// to the base filter.
    /// </summary>
    Task<IEnumerable<ChargesTransactionContract>> GetNetworkChargesTransactionsFiltered(string networkUid, NetworkTelemetryFilterRequestContract networkTelemetryFilterRequestContract);
    Task<IEnumerable<ChargesTransactionContract>> GetUserChargesTransactionsFiltered(string userEmail, UserTelemetryFilterRequestContract userTelemetryFilterRequestContract);
}
