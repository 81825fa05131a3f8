/*
 * Fetches charge sessions and charge transactions for one device, one user identified by email, or
 * one network. Each method makes a single awaited call to ITelemetryApiResource and maps the
 * returned contracts to DTO collections with AutoMapper. The unfiltered variants take a start and
 * end timestamp and an optional page limit, while the filtered variants first map a filter DTO to
 * a request contract. No state is kept between calls beyond the two injected dependencies, so the
 * methods can be called in any order, and exceptions from the resource or the mapper are not
 * caught here.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Telemetry;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Thin wrapper over the telemetry API: each method forwards its arguments and maps the
    /// returned contracts to DTOs without filtering or sorting.
    /// </summary>
    public class TelemetryService : ITelemetryService
    {
        /// <summary>
        /// Source of every telemetry contract this class returns; each public method calls it
        /// exactly once.
        /// </summary>
        private readonly ITelemetryApiResource _telemetryApiResource;
        /// <summary>
        /// Converts filter DTOs to request contracts and result contracts to DTOs, so a map must be
        /// configured for each contract and DTO pair used below.
        /// </summary>
        private readonly IMapper _mapper;

        public TelemetryService(ITelemetryApiResource telemetryApiResource, IMapper mapper)
        {
            _telemetryApiResource = telemetryApiResource;
            _mapper = mapper;
        }

        /// <summary>
        /// chargesStartTs is passed through unchanged; its unit and epoch are whatever the
        /// telemetry resource expects.
        /// </summary>
        public async Task<IEnumerable<ChargeSessionDto>> GetEvseRechargeSessionsDetails(string serialNumber, long chargesStartTs)
        {
            // Only a start timestamp is sent here; no end timestamp or page limit reaches the
            // resource from this method.
            var chargeSessionsContracts = await _telemetryApiResource.GetEvseRechargeSessionsDetails(serialNumber, chargesStartTs);

            var chargeSessionsDtos = _mapper.Map<IEnumerable<ChargeSessionDto>>(chargeSessionsContracts);

            return chargeSessionsDtos;
        }

        /// <summary>
        /// A null limitPerPage is forwarded as is, leaving paging to the resource.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionDto>> GetEvseRechargeSessions(string serialNumber, long chargesStartTs, long chargesEndTs, int? limitPerPage)
        {
            // The three trailing nulls sit in the positions the filtered device variant fills with
            // users, RFIDs and the unauthenticated-transaction flag, so this call passes none of
            // those criteria.
            var chargesTransactionsContracts = await _telemetryApiResource.GetEvseRechargeSessions(serialNumber, chargesStartTs, chargesEndTs, limitPerPage, null, null, null);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }

        /// <summary>
        /// The filter DTO is mapped first so its range, paging, user, RFID and
        /// unauthenticated-transaction criteria go to the device endpoint as separate arguments.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionDto>> GetEvseRechargeSessionsFiltered(string serialNumber, DeviceTelemetryFilterDto deviceTelemetryFilterDto)
        {
            DeviceTelemetryFilterRequestContract requestContract = _mapper.Map<DeviceTelemetryFilterRequestContract>(deviceTelemetryFilterDto);

            // Same resource method as the unfiltered variant; here the six arguments after the
            // serial number all come from the mapped contract, including the three the unfiltered
            // call leaves null.
            var chargesTransactionsContracts = await _telemetryApiResource
                .GetEvseRechargeSessions(
                serialNumber,
                requestContract.ChargesStartTs,
                requestContract.ChargesEndTs,
                requestContract.LimitPerPage,
                requestContract.Users,
                requestContract.Rfids,
                requestContract.NotAuthenticatedTransaction);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }

        /// <summary>
        /// Same shape as the unfiltered device query, keyed by the user's email instead of a serial
        /// number, and the resource method takes no extra filter arguments.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionDto>> GetUserChargesTransactions(string userEmail, long chargesStartTs, long chargesEndTs, int? limitPerPage)
        {
            var chargesTransactionsContracts = await _telemetryApiResource.GetUserChargesTransactions(userEmail, chargesStartTs, chargesEndTs, limitPerPage);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }

        /// <summary>
        /// Unlike the device variant, the mapped filter contract is passed to the resource whole.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionDto>> GetUserChargesTransactionsFiltered(string userEmail, UserTelemetryFilterDto userTelemetryFilterDto)
        {
            UserTelemetryFilterRequestContract requestContract = _mapper.Map<UserTelemetryFilterRequestContract>(userTelemetryFilterDto);

            var chargesTransactionsContracts = await _telemetryApiResource.GetUserChargesTransactionsFiltered(userEmail, requestContract);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }

        /// <summary>
        /// Network counterpart of the user query: networkUid replaces the email, and the same
        /// start, end and page-limit values are forwarded.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionDto>> GetNetworkChargesTransactions(string networkUid, long chargesStartTs, long chargesEndTs, int? limitPerPage)
        {
            var chargesTransactionsContracts = await _telemetryApiResource.GetNetworkChargesTransactions(networkUid, chargesStartTs, chargesEndTs, limitPerPage);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }

        public async Task<IEnumerable<ChargesTransactionDto>> GetNetworkChargesTransactionsFiltered(string networkUid, NetworkTelemetryFilterDto networkTelemetryFilterDto)
        {
            // As in the user variant, the whole mapped contract goes to the resource, so this call
            // does not change when fields are added to the contract.
            NetworkTelemetryFilterRequestContract requestContract = _mapper.Map<NetworkTelemetryFilterRequestContract>(networkTelemetryFilterDto);

            var chargesTransactionsContracts = await _telemetryApiResource.GetNetworkChargesTransactionsFiltered(networkUid, requestContract);

            var chargesTransactionsDtos = _mapper.Map<IEnumerable<ChargesTransactionDto>>(chargesTransactionsContracts);

            return chargesTransactionsDtos;
        }
    }
}
