using prilalin.lorremex.common.Dtos;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for the OTA configuration and the checks that use it.
    /// </summary>
    public interface IOtaConfigurationService
    {
        /// <summary>
        /// Retrieve ota configuration if exists
        /// </summary>
        /// <returns>
        /// Task with import for ota configuration OR null
        /// </returns>
        Task<OtaConfigurationDto> GetAsync();
        /// <summary>
        /// Loads the configuration itself before deciding.
        /// </summary>
        Task<bool> IsFirmwareObsolete(string deviceProfileName, string espVersion, string stmVersion);
        /// <summary>
        /// Overload that takes a configuration the caller has already loaded, so it can run
        /// synchronously.
        /// </summary>
        bool IsFirmwareObsolete(OtaConfigurationDto otaConfigurationDto, string deviceProfileName, string espVersion, string stmVersion);
        /// <summary>
        /// Decides from the device profile alone.
        /// </summary>
        Task<bool> IsLinux(string deviceProfile);
    }
}
