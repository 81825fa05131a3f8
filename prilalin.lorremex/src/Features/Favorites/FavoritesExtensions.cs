using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.Extensions;

/// <summary>
/// What the favourites list reads off a wallbox's network and off a failed live-state request.
/// </summary>
public static class FavoritesExtensions
{
    /// <summary>
    /// The backend answers a wallbox that is no longer active (moved to another network) with the
    /// WallBoxIsNotActive error code.
    /// </summary>
    public static bool IsWallBoxIsNotActiveException(this Exception exception) =>
        exception is ApiException apiException &&
        apiException.ErrorCodes.SafeAny(x => x == ServiceResponseErrorStatus.WallBoxIsNotActive);

    /// <summary>
    /// The network's power is shared by a master wallbox, local or external.
    /// </summary>
    public static bool IsMasterSlaveManaged(this NetworkType networkType) =>
        networkType is NetworkType.MasterSlave or NetworkType.ExternalMaster;
}
