/*
 * Decides which device commands and parameters a wallbox may use, over BLE or over RPC, and
 * returns one flag per requested command in request order. BLE checks combine local wallbox
 * attributes, firmware compatibility tables from the OTA configuration, and a socket authorization
 * lookup for charge start and stop. RPC checks rely only on the socket authorization fetched once
 * per batch. The single-command methods wrap the batch methods. Parameter management compares the
 * ESP32 and STM firmware versions against optional inclusive bounds.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.services.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public class WallboxCommandsCompatibilityService : IWallboxCommandsCompatibilityService
    {
        private readonly IConnectionService _connectionService;
        private readonly IOtaConfigurationService _otaConfigurationService;
        private readonly IWallboxService _wallboxService;
        private readonly ISocketService _socketService;

        public WallboxCommandsCompatibilityService(IConnectionService connectionService, IOtaConfigurationService otaConfigurationService,
            IWallboxService wallboxService, ISocketService socketService)
        {
            _connectionService = connectionService;
            _otaConfigurationService = otaConfigurationService;
            _wallboxService = wallboxService;
            _socketService = socketService;
        }

        /// <summary>
        /// With a single command the batch result holds exactly one flag, so this is true only when
        /// that one command is allowed.
        /// </summary>
        public async Task<bool> CanExecuteBleCommand(Sockets socket, IWallboxDto dto, DeviceCommand command, long currentSessionId, OtaConfigurationDto otaConfigDto = null) =>
           (await CanExecuteBleCommands(socket, dto, otaConfigDto, currentSessionId, command)).All(x => x == true);

        public async Task<bool> CanExecuteRpcCommand(string serialNumber, DeviceCommand command, long currentSessionId = 0) =>
            (await CanExecuteRpcCommands(serialNumber, currentSessionId, command)).All(x => x == true);

        public async Task<IEnumerable<bool>> CanExecuteBleCommands(Sockets socket, IWallboxDto dto, OtaConfigurationDto otaConfigDto, long currentSessionId, params DeviceCommand[] commands)
        {
            // Entries default to false, so every early return below denies all commands while
            // keeping one slot per requested command.
            var res = new bool[commands.Length];

            //prima controllo che sia associato almeno 1 comando
            if (!commands.SafeAny())
            {
                return res;
            }

            // A supplied configuration is used when it carries compatibilities; otherwise the
            // configuration service is queried.
            var compatibilities = otaConfigDto?.CommandCompatibilities ?? (await _otaConfigurationService.GetAsync()).CommandCompatibilities;

            if (compatibilities == null)
            {
                // Without compatibility data every command is denied, even those that would
                // otherwise fall to the permissive default.
                return res;
            }

            var commandCompatibilites = compatibilities.ForDeviceProfile(dto.WallboxType);

            // Both firmware strings are read once and used only by the OTA-disable checks.
            string esp = dto.WallboxAttribute.ESP32;
            string stm = dto.WallboxAttribute.StmVersion;

            for (var i = 0; i < commands.Length; i++)
            {
                var command = commands[i];

                switch (command)
                {
                    case DeviceCommand.NA:
                        res[i] = false;
                        continue;

                    case DeviceCommand.CarCharge:
                        {
                            // Manual car charge over BLE needs the wallbox outside OCPP mode and
                            // manual delivery currently allowed by the autostart and scheduling
                            // rules.
                            res[i] = dto.WallboxAttribute.IsOcppMode == false && CanStartManualDelivery(dto);
                            continue;
                        }

                    case DeviceCommand.ChargeStart:
                    case DeviceCommand.ChargeStop:
                        {
                            // When disconnected the flag stays false and the break after this
                            // if/else leaves the switch; the loop then moves on to the next
                            // command.
                            if (_connectionService.IsDisconnected())
                            {
                                res[i] = false;
                            }
                            else
                            {
                                var serialnumber = dto.SocketSerialNumber(socket);
                                // The authorization is fetched in BLE mode for the serial number
                                // tied to the given socket, once for each start or stop command in
                                // the batch.
                                var account = await _socketService.GetSocketCommandAuthorizationsAsync(serialnumber, ISocketApiResource.SocketCommandsCompatibilityCheckMode.BLE);

                                // The authorized charge command must match the request, and a
                                // session must be active: ChargeStop authorized as RemoteStop but
                                // with currentSessionId 0 still yields false.
                                res[i] = account != null && account.AvailableChargeCommand.Equals(command.Equals(DeviceCommand.ChargeStop) ? RemoteCommandAuthorization.RemoteStop : RemoteCommandAuthorization.RemoteStart)
                                    && currentSessionId > 0;
                                continue;
                            }

                            break;
                        }

                    case DeviceCommand.DisableFwOTA:
                        {
                            res[i] = commandCompatibilites.CanExecuteBleCommand(DeviceCommand.DisableFwOTA, esp, stm);
                            continue;
                        }

                    case DeviceCommand.DisableOTA:
                        {
                            res[i] = commandCompatibilites.CanExecuteBleCommand(DeviceCommand.DisableOTA, esp, stm);
                            continue;
                        }

                    default:
                        {
                            // Commands without a dedicated rule are allowed over BLE with no
                            // further check.
                            res[i] = true;
                            continue;
                        }
                }
            }

            return res;
        }

        public async Task<IEnumerable<bool>> CanExecuteRpcCommands(string serialNumber, long currentSessionId = 0, params DeviceCommand[] commands)
        {
            // A null command array produces an empty result instead of throwing.
            var res = commands?.Length > 0 ? new bool[commands.Length] : Array.Empty<bool>();

            if (_connectionService.IsDisconnected() || !commands.SafeAny())
            {
                return res;
            }

            // One RPC-mode lookup serves the whole batch; a missing authorization denies every
            // command.
            var auth = await _socketService.GetSocketCommandAuthorizationsAsync(serialNumber, ISocketApiResource.SocketCommandsCompatibilityCheckMode.RPC);
            if (auth is null)
            {
                return res;
            }

            for (int i = 0; i < commands.Length; i++)
            {
                switch (commands[i])
                {
                    case DeviceCommand.ChargeStop:
                        res[i] = auth.AvailableChargeCommand.Equals(RemoteCommandAuthorization.RemoteStop) && currentSessionId > 0;
                        continue;

                    case DeviceCommand.ChargeStart:
                        res[i] = auth.AvailableChargeCommand.Equals(RemoteCommandAuthorization.RemoteStart) && currentSessionId > 0;
                        continue;

                    case DeviceCommand.CarCharge:
                        // Unlike start and stop, a manual car charge needs only the ManualStart
                        // authorization and no active session.
                        res[i] = auth.AvailableChargeCommand.Equals(RemoteCommandAuthorization.ManualStart);
                        continue;

                    case DeviceCommand.SccCurrentLimit:
                        res[i] = auth.CanChangeSccLimit;
                        continue;

                    case DeviceCommand.DeviceSetAutostart:
                        res[i] = auth.DeviceStartConfigurationCommands.CanSetAutostart;
                        continue;

                    case DeviceCommand.DeviceSetScheduledStart:
                        res[i] = auth.DeviceStartConfigurationCommands.CanSetScheduledStart;
                        continue;
                }

                // Commands not matched above fall out of the switch and are denied, the opposite
                // of the BLE default.
                res[i] = false;
            }

            return res;
        }

        public async Task<bool> CanWbManageParameter(OtaDto dto, DeviceParameter parameter, OtaConfigurationDto otaConfigDto = null)
        {
            var compatibilities = otaConfigDto?.CommandCompatibilities ?? (await _otaConfigurationService.GetAsync()).CommandCompatibilities;

            if (compatibilities == null)
            {
                return false;
            }

            var commandCompatibilites = compatibilities.ForDeviceProfile(dto.DeviceProfile);

            // A missing profile or an empty parameter list means the parameter cannot be managed.
            if (commandCompatibilites == null || commandCompatibilites.Parameters == null || !commandCompatibilites.Parameters.SafeAny())
            {
                return false;
            }

            // Only the first entry for the parameter counts; later duplicates are ignored.
            var parameterComp = commandCompatibilites.Parameters.FirstOrDefault(x => x.Parameter == parameter);

            if (parameterComp is null)
            {
                return false;
            }

            if (parameterComp.AvailableFrom is null && parameterComp.AvailableUpTo is null)
            {
                // An entry with neither bound is allowed whatever the firmware.
                return true;
            }

            // Version parsing throws on a null or malformed firmware string, such as a single
            // component like "3"; it runs after the unconstrained-parameter shortcut, so it only
            // runs when a bound exists.
            var espVers = new Version(dto.VersionEsp);
            var stmVers = new Version(dto.VersionStm);

            // Flags start true so that a missing bound, or a bound missing one firmware component,
            // does not restrict the result.
            var espAtLeastMin = true;
            var stmAtLeastMin = true;
            var espAtMostMax = true;
            var stmAtMostMax = true;


            if (parameterComp.AvailableFrom != null)
            {
                // Lower bounds are inclusive and numeric per component: a required ESP32 "1.2"
                // against a device "1.10" gives minor 10 versus 2, so the check passes.
                espAtLeastMin = parameterComp.AvailableFrom.Esp32Version == null || espVers.CompareTo(new Version(parameterComp.AvailableFrom.Esp32Version)) >= 0;
                stmAtLeastMin = parameterComp.AvailableFrom.StmVersion == null || stmVers.CompareTo(new Version(parameterComp.AvailableFrom.StmVersion)) >= 0;
            }

            if (parameterComp.AvailableUpTo != null)
            {
                // Upper bounds are inclusive, but Version treats missing components as lower: a
                // device "1.2.0" against a limit "1.2" compares greater and fails.
                espAtMostMax = parameterComp.AvailableUpTo.Esp32Version == null || espVers.CompareTo(new Version(parameterComp.AvailableUpTo.Esp32Version)) <= 0;
                stmAtMostMax = parameterComp.AvailableUpTo.StmVersion == null || stmVers.CompareTo(new Version(parameterComp.AvailableUpTo.StmVersion)) <= 0;
            }

            // All four bounds must hold at once.
            return espAtLeastMin && stmAtLeastMin && espAtMostMax && stmAtMostMax;
        }

        private bool CanStartManualDelivery(IWallboxDto wallboxDto)
        {
            // With autostart enabled a manual charge is never offered.
            if (wallboxDto.WallboxAttribute.Autostart)
            {
                return false;
            }

            if (!wallboxDto.WallboxAttribute.Scheduling)
            {
                return true;
            }

            // With scheduling enabled, manual charging is allowed only inside a schedule, checked
            // against the local clock.
            return AmIInsideTheScheduledPeriod(wallboxDto.WallboxAttribute.Schedules, DateTime.Now);
        }

        private bool AmIInsideTheScheduledPeriod(IList<ScheduleDto> schedules, DateTime localDate)
        {
            if (schedules == null || schedules.Count == 0)
            {
                // Scheduling enabled with no schedules blocks manual charging entirely.
                return false;
            }

            // Matching any single schedule is enough.
            return schedules.Any(x => x.IsInsideSchedule(localDate));
        }
    }
}
