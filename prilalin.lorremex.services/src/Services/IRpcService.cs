using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for remote commands to chargers; each command returns a ChargerServiceState.
    /// </summary>
    public interface IRpcService
    {
        /// <summary>
        /// wallbox rpc play command
        /// </summary>
        Task<ChargerServiceState> PlayChargeAsync(string serialNumber);

        /// <summary>
        /// wallbox rpc stop command
        /// </summary>
        Task<ChargerServiceState> StopChargeAsync(string serialNumber);


        /// <summary>
        /// wallbox rpc start command
        /// </summary>
        Task<ChargerServiceState> StartChargeAsync(string serialNumber);

        /// <summary>
        /// rpc change scheduling
        /// </summary>
        /// <param name="schedules"> The schedules to pass to the Wallbox</param>
        /// <returns>Task.</returns>
        Task<ChargerServiceState> ChangeSchedulingAsync(IList<ScheduleDto> schedules, string serialNumber);


        /// <summary>
        /// rpc change sccLimit. COPS: 0 to DEVICE_MAXIMUM
        /// </summary>
        /// <param name="sccLimit">The scc limit to pass to the Wallbox</param>
        /// <returns>Task.</returns>        
        Task<ChargerServiceState> ChangeSccLimitAsync(uint sccLimit, string serialNumber);

        /// <summary>
        /// rpc change autostart
        /// </summary>
        /// <param name="autostart">The autostart boolean to pass to the Wallbox</param>
        /// <returns>Task.</returns>        
        Task<ChargerServiceState> ChangeAutostartAsync(bool autostart, string serialNumber);

        /// <summary>
        /// Sends the static available power of the local master to the charger.
        /// </summary>
        Task<ChargerServiceState> SetLocalMasterStaticAvailablePowerHandlerAsync(uint wallboxAttributeLocalMasterStaticAvailablePower, string wallboxDtoSerialNumber);

        /// <summary>
        /// rpc change Ocpp
        /// </summary>
        /// <param name="urban">The urban information</param>
        /// <returns>Task<ChargerServiceState>.</returns>
        Task<ChargerServiceState> ChangeOcppAsync(IUrban urban);
    }
}
