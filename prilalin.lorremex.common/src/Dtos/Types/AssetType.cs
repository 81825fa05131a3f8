/*
 * Kinds of asset, numbered 0 to 4 in declaration order.
 */
namespace prilalin.lorremex.common.Dtos.Types;

public enum AssetType
{
    User,
    Network,
    Group,
    NetworkInMaintenance,
    Wallbox
}
