/*
 * Repeats the creation request fields and adds the network's Uid, network type and update time.
 */
using prilalin.lorremex.common.Dtos.Types;
using System;

namespace prilalin.lorremex.services.ApiContracts;

public class InsertNetworkResponseContract : InsertNetworkRequestContract
{
    #region Properties

    public string Uid { get; set; }

    public NetworkType NetworkType { get; set; }

    public DateTime Updated { get; set; }

    #endregion
}
