/*
 * EVSE build variants: single socket (0) or urban (1).
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum EVSETypology
    {
        SingleSocket = 0,
        Urban = 1
    }
}
