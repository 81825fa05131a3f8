/*
 * Reads and writes per-socket state on the v3 sockets routes, addressing each socket by its serial
 * number. Two GETs return remote info and command authorizations as deserialized contracts. One
 * POST starts a smart tariff session and only passes its response to AssertResponseIsSuccess.
 */
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.services.Resources
{
    public class SocketApiResource : BaseApiResource, ISocketApiResource
    {
        public SocketApiResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage) { }

        public async Task<SocketRemoteInfoContract> GetSocketRemoteInfo(string socketSerialNumber, bool includeEcoInfo = true, bool includeNextSchedule = true)
        {
            // Booleans interpolate as True or False, so the defaults give
            // ?includeEcoInfo=True&includeNextSchedule=True.
            var responseMessage = await GetAsync($"v3/sockets/{socketSerialNumber}/remoteInfo?includeEcoInfo={includeEcoInfo}&includeNextSchedule={includeNextSchedule}");
            return await ApiUtils.GetResponse<SocketRemoteInfoContract>(responseMessage);
        }

        public async Task StartSmartTariffSession(string socketSerialNumber, SmartTariffSessionRequestContract contract)
        {
            using var content = ApiUtils.CreateRequest<SmartTariffSessionRequestContract>(contract);
            var responseMessage = await PostAsync($"v3/sockets/{socketSerialNumber}/smartTariffSession", content, true);
            await responseMessage.AssertResponseIsSuccess();
        }

        public async Task<SocketCommandAuthorizationsContract> GetSocketCommandAuthorizations(string socketSerialNumber, ISocketApiResource.SocketCommandsCompatibilityCheckMode checkMode)
        {
            // The enum is interpolated by its member name, not by number, unlike UpdateEcoType,
            // which casts its enum to int.
            var responseMessage = await GetAsync($"v3/sockets/{socketSerialNumber}/commandAuthorizations?checkMode={checkMode}");
            return await ApiUtils.GetResponse<SocketCommandAuthorizationsContract>(responseMessage);
        }
    }
}
