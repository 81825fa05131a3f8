/*
 * For one device profile, lists the minimum versions recorded per command for RPC and for BLE, and
 * the version window in which each parameter is available. Each version is a pair of ESP32 and STM
 * version strings.
 */
using System.Collections.Generic;

namespace prilalin.lorremex.common.Dtos
{
    public class CommandsCompatibilityDto
    {
        public string DeviceProfileName { get; set; }

        public List<CommandCompatibilityDto> Commands { get; set; }

        public List<ParameterCompatibilityDto> Parameters { get; set; }

    }

    public class CommandCompatibilityDto
    {
        public DeviceCommand Command { get; set; }
        public OtaVersionDto MinVersionForRpc { get; set; }
        public OtaVersionDto MinVersionForBle { get; set; }
    }

    public class ParameterCompatibilityDto
    {
        public DeviceParameter Parameter { get; set; }

        public OtaVersionDto AvailableFrom { get; set; }
        public OtaVersionDto AvailableUpTo { get; set; }
}

    public class OtaVersionDto
    {
        public string Esp32Version { get; set; }

        public string StmVersion { get; set; }
    }
}
