/*
 * Request to add a charger to a network, carrying only a serial number, which the single
 * constructor requires.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class InsertWallBoxInNetworkRequestContract
    {
        public string SerialNumber { get; set; }

        public InsertWallBoxInNetworkRequestContract(string serialNumber)
        {
            SerialNumber = serialNumber;
        }
    }
}
