/*
 * Exposes the current network access level as a read-only property.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
}
