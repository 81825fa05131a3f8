/*
 * Extends the charger contract with the network it belongs to and whether the user is that
 * network's admin.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.services.ApiContracts;

public class EvseWithNetworkContract : EvseContract
{
    #region Properties

    public NetworkContract Network { get; set; }

    public bool IsNetworkAdmin { get; set; }

    #endregion
}
