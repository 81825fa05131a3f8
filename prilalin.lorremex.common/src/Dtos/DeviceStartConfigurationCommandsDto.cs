/*
 * Flags whether scheduled start and autostart can be configured.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class DeviceStartConfigurationCommandsDto
    {
        public bool CanSetScheduledStart { get; set; }

        public bool CanSetAutostart { get; set; }
    }
}
