/*
 * System faults an EVSE reports, numbered 1 to 8; None, value 0, is also the default.
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum EVSESystemErrors
    {
        None = 0,
        FaultRCM = 1,
        FaultRCMTest = 2,
        CPStateE = 3,
        FaultContactor = 4,
        CPStateInvalid = 5,
        Overtemperature = 6,
        Overcurrent = 7,
        FaultPivot = 8
    }
}
