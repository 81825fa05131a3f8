/*
 * Pairs a device's actual STM and ESP32 firmware versions with the versions assigned to it and
 * their sizes, which are kept as strings. The device is identified by id, profile id and serial
 * number.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class DeviceVersionContract
{
    public string Id { get; set; }

    public string DeviceProfileId { get; set; }

    public string SerialNumber { get; set; }

    public string DeviceName { get; set; }

    public string ActualStmVersion { get; set; }

    public string ActualEsp32Version { get; set; }

    public string AssignedStmVersion { get; set; }

    public string AssignedStmSize { get; set; }

    public string AssignedEsp32Version { get; set; }

    public string AssignedEsp32Size { get; set; }
}
