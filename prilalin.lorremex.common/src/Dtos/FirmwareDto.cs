/*
 * Holds one firmware image as raw bytes with its identifier, title, device profile, version and
 * checksum strings.
 */
namespace prilalin.lorremex.common.Dtos {
    public class FirmwareDto {
        public string Id { get; set; }
        public string Title { get; set; }
        public string DeviceProfileId { get; set; }
        public byte[] Bytes { get; set; }
        public string VersionNumber { get; set; }
        public string Checksum { get; set; }
    }
}
