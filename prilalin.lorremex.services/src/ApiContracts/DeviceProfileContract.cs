/*
 * Describes a device profile by id, name and description, and whether it supports RFID.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class DeviceProfileContract
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public bool SupportsRfid { get; set; }
}
