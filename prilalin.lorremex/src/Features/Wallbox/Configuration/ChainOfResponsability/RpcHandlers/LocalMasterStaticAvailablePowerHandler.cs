/*
 * Sends the local master static available power to a wallbox over RPC when this node's command
 * matches, and otherwise hands the wallbox to its successor. After a successful RPC, and only if
 * network parameters were supplied, it either finalizes maintenance and then saves the network, or
 * just saves the network. The RPC state is returned, except in maintenance, where the state of the
 * save step replaces it.
 */
using System;
using System.Threading.Tasks;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    internal class LocalMasterStaticAvailablePowerHandler : RpcHandler
    {
        private ChainOfResponsabilityFactory.RpcChainUpdateNetworkParametersDto _rpcChainUpdateNetworkParametersDto;
        public LocalMasterStaticAvailablePowerHandler(IRpcService rpcService, DeviceCommand commandToExecute, ChainOfResponsabilityFactory.RpcChainUpdateNetworkParametersDto rpcChainUpdateNetworkParametersDto) : base(rpcService, commandToExecute)
        {
            _rpcChainUpdateNetworkParametersDto = rpcChainUpdateNetworkParametersDto;
        }

        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto)
        {
            if (_commandToExecute != DeviceCommand.SetLocalMasterStaticAvailablePower)
            {
                // If the command does not match and there is no successor, this throws, so the
                // chain must contain a node for each command it is given.
                return successor != null ? await successor.HandleRequest(wallboxDto) : throw new Exception("Chain config error");
            }

            var ret = await _rpcService.SetLocalMasterStaticAvailablePowerHandlerAsync(wallboxDto.WallboxAttribute.LocalMasterStaticAvailablePower, wallboxDto.SerialNumber);

            // A null parameters object means a plain RPC write. A failed RPC skips every network
            // and maintenance step and returns its own state.
            if (ret == ChargerServiceState.Ok && _rpcChainUpdateNetworkParametersDto != null)
            {
                if (_rpcChainUpdateNetworkParametersDto.IsInMaintenance)
                {
                    await _rpcChainUpdateNetworkParametersDto.MaintenanceService.FinalizeLocalMaintenanceAsync(_rpcChainUpdateNetworkParametersDto.NetworkDto, wallboxDto);
                    return await FinalizeInMaintenanceNetwork(wallboxDto, _rpcChainUpdateNetworkParametersDto.NetworkDto);
                }

                await _rpcChainUpdateNetworkParametersDto.NetworkService.UpdateNetworkAsync(_rpcChainUpdateNetworkParametersDto.NetworkDto);
            }

            return ret;
        }

        /// <summary>
        /// The maintenance record is deleted only after the network save completes, so a failed
        /// save leaves maintenance in place.
        /// </summary>
        private async Task<ChargerServiceState> FinalizeInMaintenanceNetwork(IWallboxDto wallboxDto, NetworkDto networkDto)
        {
            try
            {
                await _rpcChainUpdateNetworkParametersDto.NetworkService.UpdateNetworkAsync(networkDto);
                await _rpcChainUpdateNetworkParametersDto.MaintenanceService.DeleteMaintenanceAsync(networkDto.Uid);
                return ChargerServiceState.Ok;
            }
            catch (common.Exceptions.ConnectivityException)
            {
                // A connectivity failure in either call maps to NoNetwork. Other exceptions
                // propagate, and if the delete fails, the network is already saved.
                return ChargerServiceState.NoNetwork;
            }
        }
    }
}
