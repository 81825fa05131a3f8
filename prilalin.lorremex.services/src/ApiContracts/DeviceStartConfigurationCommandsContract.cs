/*
 * Holds two flags telling whether scheduled start and autostart can be set.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class DeviceStartConfigurationCommandsContract
{
    public bool CanSetScheduledStart { get; set; }
    public bool CanSetAutostart { get; set; }
}
