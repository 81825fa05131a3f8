using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Resources;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for socket information and the commands a socket allows.
    /// </summary>
    public interface ISocketService
    {
        /// <summary>
        /// Eco info and the next schedule are included unless the caller turns them off.
        /// </summary>
        Task<SocketRemoteInfoDto> GetSocketRemoteInfoAsync(string wallboxSerialNumber, bool includeEcoInfo = true, bool includeNextSchedule = true);

        /// <summary>
        /// Starts a smart tariff session on the socket with this serial number.
        /// </summary>
        Task StartSmartTariffSession(
            string socketSerialNumber,
            SmartTariffSessionRequestDto sessionRequestDto);

        /// <summary>
        /// Retrieves the supported commands associated with a Socket
        /// </summary>
        /// <param name="socketSerialNumber">Connector serial number</param>
        /// <param name="checkMode">Full mode additionally checks the date range and device firmware version compatibility for schedules and physical lock unlock </param>
        Task<SocketCommandAuthorizationsDto> GetSocketCommandAuthorizationsAsync(
            string socketSerialNumber,
            ISocketApiResource.SocketCommandsCompatibilityCheckMode checkMode);
    }
}
