/*
 * Sends the dto's autostart flag over RPC to the wallbox with this serial number when the command
 * given at construction is Autostart; any other command is handed to the next link of the handler
 * chain.
 */
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    public class AutostartHandler : RpcHandler
    {
        public AutostartHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }
        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            if (_commandToExecute != DeviceCommand.Autostart)
            {
                // A missing successor throws instead of returning a state, so a chain that reaches
                // this point without a later link ends in an exception.
                return successor != null ? await successor.HandleRequest(wallboxDto) : throw new Exception("Chain config error");
            }
            return await _rpcService.ChangeAutostartAsync(wallboxDto.WallboxAttribute.Autostart, wallboxDto.SerialNumber);
        }
    }
}
