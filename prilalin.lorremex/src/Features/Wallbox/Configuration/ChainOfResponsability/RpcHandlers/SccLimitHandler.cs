/*
 * Sends the dto's SCC limit over RPC to the wallbox with this serial number when the command given
 * at construction is SccLimit, and otherwise forwards the dto to the successor link.
 */
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    internal class SccLimitHandler : RpcHandler
    {
        public SccLimitHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }

        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            if (_commandToExecute != DeviceCommand.SccLimit)
            {
                // A missing successor throws rather than returning an error state.
                return successor != null ? await successor.HandleRequest(wallboxDto) : throw new Exception("Chain config error");
            }
            return await _rpcService.ChangeSccLimitAsync(wallboxDto.WallboxAttribute.SCCLimit, wallboxDto.SerialNumber);
        }
    }
}
