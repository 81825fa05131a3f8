/*
 * Carries OTA configuration: ESP and STM versions per device profile, command and parameter
 * compatibility per profile, and a list of Linux profile names. Commands carry minimum firmware
 * versions separately for RPC and BLE delivery. Parameters carry a range of availability bounded
 * by two OtaVersionDto values.
 */
using System.Collections.Generic;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts
{
    public class OtaConfigurationContract
    {
        #region Properties

        public OtaLiteContract[] Otas { get; set; }

        public CommandsCompatibilityContract[] CommandCompatibilities { get; set; }

        public string[] LinuxProfiles { get; set; }

        #endregion
    }

    public class OtaLiteContract
    {
        public string DeviceProfile { get; set; }

        public string VersionEsp { get; set; }

        public string VersionStm { get; set; }
    }

    public class CommandsCompatibilityContract
    {
        #region Properties

        public string DeviceProfileName { get; set; }
        
        public List<CommandCompatibilityContract> Commands { get; set; }

        public List<ParameterCompatibilityContract> Parameters { get; set; }

        #endregion
    }

    public class CommandCompatibilityContract
    {
        #region Properties

        public DeviceCommand Command { get; set; }
        
        /// <summary>
        /// Each minimum pairs an ESP32 version with an STM version, so a command's RPC and BLE
        /// requirements can differ per chip.
        /// </summary>
        public OtaVersionContract MinVersionForRpc { get; set; }

        public OtaVersionContract MinVersionForBle { get; set; }

        #endregion
    }

    public class ParameterCompatibilityContract
    {
        #region Properties

        public DeviceParameter Parameter { get; set; }

        /// <summary>
        /// Uses the common OtaVersionDto rather than OtaVersionContract, unlike the command
        /// minimums.
        /// </summary>
        public OtaVersionDto AvailableFrom { get; set; }

        public OtaVersionDto AvailableUpTo { get; set; }

        #endregion
    }

    public class OtaVersionContract
    {
        #region Properties

        public string Esp32Version { get; set; }

        public string StmVersion { get; set; }

        #endregion
    }
}
