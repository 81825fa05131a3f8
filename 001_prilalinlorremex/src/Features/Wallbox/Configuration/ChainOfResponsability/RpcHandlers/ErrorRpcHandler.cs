using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    /// <summary>
    /// Adds no HandleRequest of its own; all handling comes from RpcHandler.
    /// </summary>
    public class ErrorRpcHandler : RpcHandler
    {
        public ErrorRpcHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }
    }
}
