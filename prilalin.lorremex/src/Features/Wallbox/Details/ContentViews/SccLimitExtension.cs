namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

/// <summary>
/// The SCC limit is the wallbox's current limit in milliamperes (6500–32000); the configuration
/// tab shows it as the power it allows, at 230 V per phase, in kilowatts with one decimal.
/// </summary>
public static class SccLimitExtension
{
    private const decimal PhaseVoltage = 230m;

    /// <summary>
    /// 32000 mA on one phase gives 7.4 kW.
    /// </summary>
    public static decimal ToMonophaseKWatt(this uint sccLimitMilliamperes) => ToKWatt(sccLimitMilliamperes, 1);

    /// <summary>
    /// 16000 mA on three phases gives 11.0 kW.
    /// </summary>
    public static decimal ToThreephaseKWatt(this uint sccLimitMilliamperes) => ToKWatt(sccLimitMilliamperes, 3);

    private static decimal ToKWatt(uint sccLimitMilliamperes, int phases) =>
        Math.Round(sccLimitMilliamperes / 1000m * PhaseVoltage * phases / 1000m, 1);
}
