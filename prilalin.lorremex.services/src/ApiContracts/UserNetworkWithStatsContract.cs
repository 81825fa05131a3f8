/*
 * Adds counts of chargers, users and RFID tags in the network to the user's network view.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class UserNetworkWithStatsContract : UserNetworkContract
{
    #region Properties

    public int NumEvsesInNetwork { get; set; }

    public int NumUsersInNetwork { get; set; }

    public int NumRfidsInNetwork { get; set; }

    #endregion
}
