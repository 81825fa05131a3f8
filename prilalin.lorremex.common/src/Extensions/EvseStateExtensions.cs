/*
 * True only for the Charging state; every other EVSEState value gives false.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Extensions;

public static class EvseStateExtensions
{
    public static bool IsCharging(this EVSEState state) =>
        state == EVSEState.Charging;
}
