using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Telemetry;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for charge-session telemetry of wallboxes, users and networks.
    /// </summary>
    public interface ITelemetryService
    {
        /// <summary>
        /// Get the wallbox charge sessions details
        /// </summary>
        /// <param name="serialNumber">the wallbox serial number</param>
        /// <param name="chargesStartTs">charges start timestamp to filter</param>        
        /// <returns>
        /// List of wallbox charge details or empty list
        /// </returns>
        Task<IEnumerable<ChargeSessionDto>> GetEvseRechargeSessionsDetails(string serialNumber, long chargesStartTs);

        /// <summary>
        /// Get the wallbox charge sessions
        /// </summary>
        /// <param name="serialNumber">the wallbox serial number</param>
        /// <param name="chargesStartTs">The start timestamp</param>
        /// <param name="chargesEndTs">The end timestamp</param>
        /// <param name="limitPerPage">limit per page</param>
        /// <returns>List of rechrges transactions</returns>
        /// <exception cref="ApplicationLayerException">
        /// with <see cref="ApplicationErrorType.GenericNetworkError"/> if any request error. In the message exception inside the NetworkException will contained the cause message
        /// </exception>
        Task<IEnumerable<ChargesTransactionDto>> GetEvseRechargeSessions(string serialNumber, long chargesStartTs, long chargesEndTs, int? limitPerPage);

        /// <summary>
        /// Get the filtered rechageSessions from an Evse
        /// </summary>
        Task<IEnumerable<ChargesTransactionDto>> GetEvseRechargeSessionsFiltered(string serialNumber, DeviceTelemetryFilterDto deviceTelemetryFilterDto);

        /// <summary>
        /// Get the user wallbox charges
        /// </summary>
        /// <param name="userEmail">the user email</param>
        /// <param name="chargesStartTs">The start timestamp</param>
        /// <param name="chargesEndTs">The end timestamp</param>
        /// <param name="limitPerPage">limit per page</param>
        /// <returns>List of rechrges transactions</returns>
        /// <exception cref="ApplicationLayerException">
        /// with <see cref="ApplicationErrorType.GenericNetworkError"/> if any request error. In the message exception inside the NetworkException will contained the cause message
        /// </exception>
        Task<IEnumerable<ChargesTransactionDto>> GetUserChargesTransactions(string userEmail, long chargesStartTs, long chargesEndTs, int? limitPerPage);

        /// <summary>
        /// Get the filtered rechageSessions from a user
        /// </summary>
        /// <param name="userEmail">The user email</param>
        /// <param name="userTelemetryFilterDto">the user telemetry filter dto</param>
        Task<IEnumerable<ChargesTransactionDto>> GetUserChargesTransactionsFiltered(string userEmail, UserTelemetryFilterDto userTelemetryFilterDto);

        /// <summary>
        /// Get the network wallboxes charges
        /// </summary>
        /// <param name="networkUid">the network uid</param>
        /// <param name="chargesStartTs">The start timestamp</param>
        /// <param name="chargesEndTs">The end timestamp</param>
        /// <param name="limitPerPage">limit per page</param>
        /// <returns>List of rechrges transactions</returns>
        /// <exception cref="ApplicationLayerException">
        /// with <see cref="ApplicationErrorType.GenericNetworkError"/> if any request error. In the message exception inside the NetworkException will contained the cause message
        /// </exception>
        Task<IEnumerable<ChargesTransactionDto>> GetNetworkChargesTransactions(string networkUid, long chargesStartTs, long chargesEndTs, int? limitPerPage);

        /// <summary>
        /// Get the filtered rechargeSessions from a network
        /// </summary>
        /// <param name="networkUid">the network uid</param>
        Task<IEnumerable<ChargesTransactionDto>> GetNetworkChargesTransactionsFiltered(string networkUid, NetworkTelemetryFilterDto networkTelemetryFilterDto);
    }
}
