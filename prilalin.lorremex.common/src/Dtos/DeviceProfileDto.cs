/*
 * Identifies a device profile by id, name and description.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class DeviceProfileDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
