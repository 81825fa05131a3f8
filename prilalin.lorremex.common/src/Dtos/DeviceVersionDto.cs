/*
 * Names one charger with its serial number and its current STM and ESP32 versions.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class DeviceVersionDto
    {
        public string WallboxName { get; set; }
        public string SerialNumber { get; set; }
        public string ActualStmVersion { get; set; }
        public string ActualEsp32Version { get; set; }


    }
}
