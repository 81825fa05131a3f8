/*
 * Sends remote commands to charging hardware, with one public method per command, each forwarding
 * its contract and serial number to one of two private helpers. PostSocketRpc posts to the socket
 * commands route and handles play, stop and start charge. PostEvseRpc posts to the EVSE
 * configurations route and handles scheduling, the SCC limit, autostart, static available power
 * and OCPP. Both helpers serialize the contract, send it and pass the response to
 * AssertResponseIsSuccess without returning anything.
 */
using System.Net.Http.Json;
using System.Threading.Tasks;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.services.Resources
{
    public class RpcResource : BaseApiResource, IRpcResource
    {
        public RpcResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage) { }

        public async Task PlayChargeAsync(PlayChargeRpcContract request, string serialNumber)
        {
            await PostSocketRpc(request, "playcharge", serialNumber);
        }

        public async Task StopChargeAsync(StopChargeRpcContract request, string serialNumber)
        {
            await PostSocketRpc(request, "stopcharge", serialNumber);
        }

        public async Task StartChargeAsync(StartChargeRpcContract request, string serialNumber)
        {
            await PostSocketRpc(request, "startcharge", serialNumber);
        }

        public async Task ChangeSchedulingAsync(ChangeSchedulingRpcContract request, string serialNumber)
        {
            await PostEvseRpc(request, "scheduledAutostart", serialNumber);
        }

        public async Task ChangeSccLimitAsync(ChangeSccLimitRpcContract request, string serialNumber)
        {
            await PostEvseRpc(request, "sccLimit", serialNumber);
        }

        public async Task ChangeAutostartAsync(ChangeAutostartRpcContract request, string serialNumber)
        {
            await PostEvseRpc(request, "autostart", serialNumber);
        }

        public async Task SetLocalMasterStaticAvailablePowerAsync(SetLocalMasterStaticAvailablePowerRpcContract request, string serialNumber)
        {
            await PostEvseRpc(request, "localMasterStaticAvailablePower", serialNumber);
        }

        public async Task ChangeOcppAsync(OcppRpcContract request, string serialNumber)
        {
            await PostEvseRpc(request, "ocpp", serialNumber);
        }

        /// <summary>
        /// Generic so that any contract type can be serialized. For example, PlayChargeAsync with
        /// serial S posts to v3/sockets/S/commands/playcharge.
        /// </summary>
        private async Task PostSocketRpc<TContract>(TContract request, string endpoint, string serialNumber)
        {
            using var content = ApiUtils.CreateRequest<TContract>(request);
            var url = $"v3/sockets/{serialNumber}/commands/{endpoint}";
            // Both helpers pass false as PostAsync's third argument, while the other resource
            // classes' POSTs pass true.
            var response = await PostAsync(url, content, false);
            await response.AssertResponseIsSuccess();
        }

        private async Task PostEvseRpc<TContract>(TContract request, string endpoint, string serialNumber)
        {
            using var content = ApiUtils.CreateRequest<TContract>(request);
            var url = $"v3/evses/{serialNumber}/configurations/{endpoint}";
            var response = await PostAsync(url, content, false);
            await response.AssertResponseIsSuccess();
        }
    }
}
