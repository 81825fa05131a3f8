/*
 * Sends remote commands to a charger identified by serial number: each public method builds a
 * request contract, passes it to the RPC resource, and turns the outcome into a
 * ChargerServiceState. Methods that change configuration (scheduling, SCC limit, static available
 * power, OCPP and autostart) then ask the wallbox service to raise its update notification for
 * that serial number; play, stop and start do not. Six of the eight methods catch the common
 * ApiException and map it to a state through one shared switch, while the SCC limit and static
 * power methods let exceptions reach the caller. No state is held beyond the injected
 * dependencies.
 */
using AutoMapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Utils;

namespace prilalin.lorremex.services.Services
{
    public class RpcService : IRpcService
    {
        /// <summary>
        /// Transport for every command; each method awaits one call on it before deciding the
        /// returned state.
        /// </summary>
        private readonly IRpcResource _rpcResource;
        /// <summary>
        /// Only used after a successful configuration change, so listeners refresh the charger
        /// identified by the same serial number.
        /// </summary>
        private readonly IWallboxService _wallboxService;
        private readonly IMapper _mapper;

        public RpcService(IRpcResource rpcResource, IMapper mapper, IWallboxService wallboxService)
        {
            _rpcResource = rpcResource;
            _mapper = mapper;
            _wallboxService = wallboxService;
        }

        public async Task<ChargerServiceState> PlayChargeAsync(string serialNumber)
        {
            try
            {
                // The contract carries no fields; the serial number passed alongside is what
                // selects the charger.
                var rpcContract = new PlayChargeRpcContract();

                await _rpcResource.PlayChargeAsync(rpcContract, serialNumber);

                // Reached only when the resource call completes without throwing, so this state
                // means the command was accepted, not that charging resumed.
                return ChargerServiceState.ConfigUpdated;
            }
            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        public async Task<ChargerServiceState> StopChargeAsync(string serialNumber)
        {
            try
            {
                var rpcContract = new StopChargeRpcContract();

                await _rpcResource.StopChargeAsync(rpcContract, serialNumber);

                return ChargerServiceState.ChargingStopped;
            }
            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        public async Task<ChargerServiceState> StartChargeAsync(string serialNumber)
        {
            try
            {
                var rpcContract = new StartChargeRpcContract();

                await _rpcResource.StartChargeAsync(rpcContract, serialNumber);

                return ChargerServiceState.ChargingStarted;
            }
            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        public async Task<ChargerServiceState> ChangeSchedulingAsync(IList<ScheduleDto> schedules, string serialNumber)
        {
            try
            {
                // Active is fixed to true, so this path always sends the schedules as enabled; the
                // DTO list is converted element by element by the mapper.
                var rpcContract = new ChangeSchedulingRpcContract
                {
                    Schedules = _mapper.Map<IEnumerable<ScheduleContract>>(schedules),
                    Active = true
                };

                await _rpcResource.ChangeSchedulingAsync(rpcContract, serialNumber);

                // Runs only after the resource call returns; an ApiException jumps to the catch
                // and skips this notification.
                _wallboxService.TriggerWallboxUpdated(serialNumber);

                return ChargerServiceState.SetSchedulingScheduled;
            }
            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        public async Task<ChargerServiceState> ChangeSccLimitAsync(uint sccLimit, string serialNumber)
        {
            // There is no try block here, so an ApiException from the resource propagates to the
            // caller instead of being mapped to a state.
            var rpcContract = new ChangeSccLimitRpcContract
            {
                SccLimit = sccLimit
            };

            await _rpcResource.ChangeSccLimitAsync(rpcContract, serialNumber);

            _wallboxService.TriggerWallboxUpdated(serialNumber);

            return ChargerServiceState.SccLimitChanged;
        }

        public async Task<ChargerServiceState> SetLocalMasterStaticAvailablePowerHandlerAsync(uint wallboxAttributeLocalMasterStaticAvailablePower, string serialNumber)
        {
            var rpcContract = new SetLocalMasterStaticAvailablePowerRpcContract
            {
                LocalMasterStaticAvailablePower = (int)wallboxAttributeLocalMasterStaticAvailablePower
            };

            await _rpcResource.SetLocalMasterStaticAvailablePowerAsync(rpcContract, serialNumber);

            // As with the SCC limit, the notification is raised only when the resource call
            // completes; any exception leaves this method before it.
            _wallboxService.TriggerWallboxUpdated(serialNumber);

            return ChargerServiceState.SccLimitChanged;
        }

        public async Task<ChargerServiceState> ChangeOcppAsync(IUrban urbanDto)
        {
            try
            {
                // Builds one SocketOcppContract per socket of the charger, pairing each socket's
                // OCPP id with its serial number, alongside the charger-wide server link and OCPP
                // mode flag.
                var rpcContract = new OcppRpcContract
                {
                    OcppLink = urbanDto.WallboxAttribute.OcppServer,
                    OcppOn = urbanDto.WallboxAttribute.IsOcppMode,
                    SocketConfigs = urbanDto.Sockets.Select(s => new SocketOcppContract
                    {
                        OcppId = s.OcppId,
                        SocketSerialNumber = s.SerialNumber
                    }).ToList()
                };

                await _rpcResource.ChangeOcppAsync(rpcContract, urbanDto.SerialNumber);

                // The serial number comes from the DTO itself, matching the one the command was
                // sent to.
                _wallboxService.TriggerWallboxUpdated(urbanDto.SerialNumber);

                return ChargerServiceState.SccLimitChanged;
            }

            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        public async Task<ChargerServiceState> ChangeAutostartAsync(bool autostart, string serialNumber)
        {
            try
            {
                var rpcContract = new ChangeAutostartRpcContract()
                {
                    Autostart = autostart
                };

                await _rpcResource.ChangeAutostartAsync(rpcContract, serialNumber);

                _wallboxService.TriggerWallboxUpdated(serialNumber);

                return ChargerServiceState.SccLimitChanged;
            }
            catch (common.Exceptions.ApiException e)
            {
                return MapApiExceptionError(e);
            }
        }

        /// <summary>
        /// Only the first error code is examined; FirstOrDefault yields the element type's default
        /// instead of throwing when the list is empty, and any code other than the four listed
        /// falls through to UnknownServiceError.
        /// </summary>
        private static ChargerServiceState MapApiExceptionError(common.Exceptions.ApiException e)
        {
            return e.ErrorCodes.FirstOrDefault() switch
            {
                ServiceResponseErrorStatus.OfflineOcppDisabled => ChargerServiceState.OfflineOcppDisabled,
                ServiceResponseErrorStatus.InvalidSchedule => ChargerServiceState.InvalidSchedule,
                ServiceResponseErrorStatus.EvseIsChargingCannotUpdateSchedule => ChargerServiceState.CantChangeScheduleWhileCharging,
                ServiceResponseErrorStatus.EvseIsChargingCannotUpdate => ChargerServiceState.CantChangeOcppWhileCharging,
                _ => ChargerServiceState.UnknownServiceError,
            };
        }

    }
}
