/*
 * Network details edited offline and kept for upload, together with the time of the last change.
 */
namespace prilalin.lorremex.common.Dtos.OfflineEditDtos
{
    public class NetworkRegistryToUploadDto
    {
        public string Uid { get; set; }

        public string DisplayName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string ZipCode { get; set; }

        public string Country { get; set; }

        public string TimeZone { get; set; }

        /// <summary>
        /// Time of the last edit to this record.
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
