/*
 * Holds a version name, version number and device profile id as strings.
 */
namespace prilalin.lorremex.services.Services
{
    public class WallboxVersionDto
    {
        public string VersionName { get; set; }
        public string VersionNumber { get; set; }
        public string DeviceProfileId { get; set; }
    }
}
