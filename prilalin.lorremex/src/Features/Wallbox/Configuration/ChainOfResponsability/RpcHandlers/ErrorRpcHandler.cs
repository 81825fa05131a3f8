using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    public class ErrorRpcHandler : RpcHandler
    {
        public ErrorRpcHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }

        /// <summary>
        /// Last link of the chain: no handler before it knows the command, so nothing is sent to
        /// the wallbox and the caller gets an error state to show.
        /// </summary>
        public override Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            return Task.FromResult(ChargerServiceState.Error);
        }
    }
}
