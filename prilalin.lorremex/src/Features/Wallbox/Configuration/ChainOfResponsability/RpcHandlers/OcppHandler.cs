/*
 * Pushes OCPP settings over RPC when the command given at construction is Ocpp; any other command
 * is passed on to the successor link.
 */
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    public class OcppHandler : RpcHandler
    {
        public OcppHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }
        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            if (_commandToExecute != DeviceCommand.Ocpp)
            {
                return successor != null ? await successor.HandleRequest(wallboxDto) : throw new Exception("Chain config error");
            }
            // Unlike the other links, this passes the whole dto; the as cast gives null instead of
            // throwing when the dto is not an IUrban.
            return await _rpcService.ChangeOcppAsync(wallboxDto as IUrban);
        }
    }
}
