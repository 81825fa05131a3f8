/*
 * Maintenance entry: network id, user email and creation date, all plain strings.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class NetworkMaintenanceDto
    {
        public string CreateDate { get; set; }
        public string NetworkId { get; set; }
        public string UserEmail { get; set; }
    }
}
