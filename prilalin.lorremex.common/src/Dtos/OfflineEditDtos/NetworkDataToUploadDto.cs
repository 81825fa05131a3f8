/*
 * Wraps the network registry entry queued for upload.
 */
namespace prilalin.lorremex.common.Dtos.OfflineEditDtos
{
    public class NetworkDataToUploadDto
    {
        public NetworkRegistryToUploadDto NetworkRegistryToUploadDto { get; set; }
    }
}
