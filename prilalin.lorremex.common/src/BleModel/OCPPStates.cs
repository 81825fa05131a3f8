/*
 * OCPP link states; value 1 is left without a name.
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum OCPPStates
    {
        Unknown = 0,
        Connected = 2,
        Disconnected = 3
    }
}
