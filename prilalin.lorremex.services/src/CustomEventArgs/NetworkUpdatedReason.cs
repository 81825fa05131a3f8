/*
 * Reason a network was updated. Standard is 0, so it is the default.
 */
namespace prilalin.lorremex.services.CustomEventArgs;

public enum NetworkUpdatedReason
{
    Standard,
    EvseRemovedFromNetwork
}
