using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The colour of each charger state, shared by the state converters: green while charging, red on
/// an error or when unavailable, yellow while a car waits (authorization, power, a schedule), blue
/// when the charger is free or finishing, gray when the state is unknown or reserved.
/// </summary>
internal static class EvseStateColors
{
    public static Color For(EVSEState state) => state switch
    {
        EVSEState.Charging => Palette.PrilalinSuccess,
        EVSEState.EVSEError or EVSEState.Unavailable => Palette.PrilalinDanger,
        EVSEState.EVConnectedWaitAuth or EVSEState.EVConnectedAuthorized or EVSEState.EVConnectedWaitPower
            or EVSEState.Preparing or EVSEState.ScheduledPause or EVSEState.SmartTariffPause => Palette.PrilalinYellow,
        EVSEState.Standby or EVSEState.Finishing => Palette.PrilalinBlue,
        _ => Palette.PrilalinGray,
    };
}
