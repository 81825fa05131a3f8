/*
 * Records a network under maintenance with its uid, the user email and the creation date as text.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class NetworkInMaintenanceContract
    {
        public string CreateDate { get; set; }

        public string NetworkUid { get; set; }

        public string UserEmail { get; set; }
    }
}
