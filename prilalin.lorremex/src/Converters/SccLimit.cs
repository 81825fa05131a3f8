using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Power at a current limit, for the two SccLimitInWatt converters: amperes × 230 V × phases.
/// </summary>
internal static class SccLimit
{
    private const double PhaseVoltage = 230;

    /// <summary>
    /// The limit may come as a number or as the text of an entry ("32"); anything that is not a
    /// number gives "-- kW".
    /// </summary>
    public static string ToKilowattText(object value, int phases)
    {
        var text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var amperes)
            && !double.TryParse(text, NumberStyles.Float, PrilalinSettings.CurrentCulture, out amperes))
        {
            return "-- kW";
        }

        var kilowatts = Math.Round(amperes * PhaseVoltage * phases / 1000.0, 1);
        return $"{kilowatts.ToString(PrilalinSettings.CurrentCulture)} kW";
    }
}
