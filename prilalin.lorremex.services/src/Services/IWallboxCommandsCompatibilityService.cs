using prilalin.lorremex.common.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for checking which parameters and commands a wallbox supports.
    /// </summary>
    public interface IWallboxCommandsCompatibilityService
    {
        /// <summary>
        /// Check if a wallbox has the capability of managing a DeviceParameter
        /// </summary>
        /// <param name="dto">ota info in detail</param>
        /// <param name="parameter">the parameter to check</param>
        /// <returns>if the Wb is capable or not ,otherwise returns exception</returns>
        Task<bool> CanWbManageParameter(OtaDto dto, DeviceParameter parameter, OtaConfigurationDto otaConfigDto = null);

        /// <summary>
        /// The default of 0 means no session is active.
        /// </summary>
        Task<bool> CanExecuteRpcCommand(string serialNumber, DeviceCommand command, long currentSessionId = 0L);

        /// <summary>
        /// The OTA configuration is optional and may be left null.
        /// </summary>
        Task<bool> CanExecuteBleCommand(Sockets socket, IWallboxDto dto, DeviceCommand command, long currentSessionId, OtaConfigurationDto otaConfigDto = null);

        /// <summary>
        /// Retrieves the supported remote commands associated with an evse
        /// </summary>
        /// <param name="serialNumber">Evse serial number</param>
        /// <param name="currentSessionId">Current session id. If set to 0 no active session is present</param>
        /// <param name="commands">The commands to be tested for compatibility</param>
        /// <returns>List of bool</returns>
        Task<IEnumerable<bool>> CanExecuteRpcCommands(string serialNumber, long currentSessionId = 0L, params DeviceCommand[] commands);

        /// <summary>
        /// Retrieves the supported ble commands associated with an evse
        /// </summary>
        /// <param name="socket">Connector object</param>
        /// <param name="dto">Evse object</param>
        /// <param name="otaConfigDto">Ota configuration object</param>
        /// <param name="currentSessionId">Current session id. If set to 0 no active session is present</param>
        /// <param name="commands">The commands to be tested for compatibility</param>
        /// <returns>List of bool</returns>
        Task<IEnumerable<bool>> CanExecuteBleCommands(Sockets socket, IWallboxDto dto, OtaConfigurationDto otaConfigDto, long currentSessionId, params DeviceCommand[] commands);
    }
}
