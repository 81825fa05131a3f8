/*
 * Builds query URLs for the recharge-session endpoints and decodes each response through
 * ApiUtils.GetResponse over the base class's GET. The start and end timestamps are always sent.
 * Optional filters are added only when set, and list filters repeat their key once per item.
 */
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Resources
{
    public class TelemetryApiResource : BaseApiResource, ITelemetryApiResource
    {
        public TelemetryApiResource(HttpClient httpClient, Services.IOidcService oidcService, common.Interfaces.ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage)
        {
        }

        public async Task<IEnumerable<ChargeSessionContract>> GetEvseRechargeSessionsDetails(string serialNumber, long sessionId)
        {
            var url = $"v3/evses/{serialNumber}/rechargeSessions/{sessionId}";

            return await ApiUtils.GetResponse<IEnumerable<ChargeSessionContract>>(await GetAsync(url));
        }

        /// <summary>
        /// For serial SN1, range 100 to 200, users a and b and limit 10, the URL is
        /// v3/evses/SN1/rechargeSessions?chargesStartTs=100&amp;chargesEndTs=200&amp;Users=a&amp;Users=b&amp;limitPerPage=10.
        /// Null or empty user and rfid lists add nothing.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionContract>> GetEvseRechargeSessions(string serialNumber, long chargesStartTs, long chargesEndTs, int? limitPerPage, string[] users, string[] rfids, bool? notAuthenticatedTransaction)
        {
            var url = $"v3/evses/{serialNumber}/rechargeSessions?" +
                $"chargesStartTs={chargesStartTs}&" +
                $"chargesEndTs={chargesEndTs}";

            if (users != null && users.Any())
                foreach (var user in users)
                    url += $"&Users={user}";

            if (rfids != null && rfids.Any())
                foreach (var rfid in rfids)
                    url += $"&Rfids={rfid}";

            if (limitPerPage.HasValue)
                url += $"&limitPerPage={limitPerPage}";

            // A bool is interpolated as True or False.
            if (notAuthenticatedTransaction.HasValue)
                url += $"&notAuthenticatedTransaction={notAuthenticatedTransaction}";

            return await ApiUtils.GetResponse<IEnumerable<ChargesTransactionContract>>(await GetAsync(url));
        }

        public async Task<IEnumerable<ChargesTransactionContract>> GetNetworkChargesTransactions(string networkUid, long chargesStartTs, long chargesEndTs, int? limitPerPage)
        {
            // Unlike the evse query, the page limit is the only filter that can be added here.
            var url = $"v3/networks/{networkUid}/rechargeSessions?" +
                $"chargesStartTs={chargesStartTs}&" +
                $"chargesEndTs={chargesEndTs}&";

            if (limitPerPage.HasValue)
                url += $"&limitPerPage={limitPerPage}";

            return await ApiUtils.GetResponse<IEnumerable<ChargesTransactionContract>>(await GetAsync(url));
        }

        /// <summary>
        /// Uses the same range query keyed by the user's email instead of a charger, with the limit
        /// as the only optional filter.
        /// </summary>
        public async Task<IEnumerable<ChargesTransactionContract>> GetUserChargesTransactions(string userEmail, long chargesStartTs, long chargesEndTs, int? limitPerPage)
        {
            var url = $"v3/users/{userEmail}/rechargeSessions?" +
                $"chargesStartTs={chargesStartTs}&" +
                $"chargesEndTs={chargesEndTs}";

            if (limitPerPage.HasValue)
                url += $"&limitPerPage={limitPerPage}";

            return await ApiUtils.GetResponse<IEnumerable<ChargesTransactionContract>>(await GetAsync(url));
        }

        public async Task<IEnumerable<ChargesTransactionContract>> GetNetworkChargesTransactionsFiltered(string networkUid, NetworkTelemetryFilterRequestContract networkTelemetryFilterRequestContract)
        {
            // Every part ends with &, so the finished URL has a trailing & after its last filter.
            // The list keys here are lowercase evses, rfids and users, unlike Users and Rfids in
            // the evse query.
            var url = $"v3/networks/{networkUid}/rechargeSessions?" +
                              $"chargesStartTs={networkTelemetryFilterRequestContract.ChargesStartTs}&" +
                              $"chargesEndTs={networkTelemetryFilterRequestContract.ChargesEndTs}&";

            if (networkTelemetryFilterRequestContract.LimitPerPage.HasValue)
                url += $"limitPerPage={networkTelemetryFilterRequestContract.LimitPerPage}&";

            if (networkTelemetryFilterRequestContract.NotAuthenticatedTransaction.HasValue)
                url += $"notAuthenticatedTransaction={networkTelemetryFilterRequestContract.NotAuthenticatedTransaction.Value}&";

            // WallBoxes, Rfids and Users are enumerated without a null check, so the contract must
            // supply lists. Empty lists add nothing.
            foreach (var evs in networkTelemetryFilterRequestContract.WallBoxes)
                url += $"evses={evs}&";

            foreach (var rfid in networkTelemetryFilterRequestContract.Rfids)
                url += $"rfids={rfid}&";

            foreach (var userEmail in networkTelemetryFilterRequestContract.Users)
                url += $"users={userEmail}&";

            return await ApiUtils.GetResponse<IEnumerable<ChargesTransactionContract>>(await GetAsync(url));
        }

        public async Task<IEnumerable<ChargesTransactionContract>> GetUserChargesTransactionsFiltered(string userEmail, UserTelemetryFilterRequestContract userTelemetryFilterRequestContract)
        {
            var url = $"v3/users/{userEmail}/rechargeSessions?" +
                $"chargesStartTs={userTelemetryFilterRequestContract.ChargesStartTs}&" +
                $"chargesEndTs={userTelemetryFilterRequestContract.ChargesEndTs}&";

            // Same layout as the network filter, but with no unauthenticated flag and no user
            // list. WallBoxes and Rfids must be non-null.
            if (userTelemetryFilterRequestContract.LimitPerPage.HasValue)
                url += $"limitPerPage={userTelemetryFilterRequestContract.LimitPerPage}&";

            foreach (string wallBoxName in userTelemetryFilterRequestContract.WallBoxes)
                url += $"evses={wallBoxName}&";

            foreach (string rfid in userTelemetryFilterRequestContract.Rfids)
                url += $"rfids={rfid}&";

            return await ApiUtils.GetResponse<IEnumerable<ChargesTransactionContract>>(await GetAsync(url));
        }
    }
}
