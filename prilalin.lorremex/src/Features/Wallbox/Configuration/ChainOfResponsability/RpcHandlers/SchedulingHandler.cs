/*
 * Sends the dto's schedule list over RPC to the wallbox with this serial number when the command
 * given at construction is Scheduling; any other command goes to the successor link, and a missing
 * successor throws.
 */
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    public class SchedulingHandler : RpcHandler
    {
        public SchedulingHandler(IRpcService rpcService, DeviceCommand commandToExecute) : base(rpcService, commandToExecute)
        {
        }

        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            if (_commandToExecute != DeviceCommand.Scheduling)
            {
                return successor != null ? await successor.HandleRequest(wallboxDto) : throw new Exception("Chain config error");
            }
            // The ChargerServiceState returned here comes straight from the RPC service.
            return await _rpcService.ChangeSchedulingAsync(wallboxDto.WallboxAttribute.Schedules, wallboxDto.SerialNumber);

        }
    }
}
