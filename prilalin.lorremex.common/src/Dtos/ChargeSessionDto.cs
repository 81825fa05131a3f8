/*
 * Describes one charge session with raw watt and watt-hour readings, per-phase currents and user
 * data, and derives display values from them. The formatted properties go through private static
 * helpers that turn null or zero into a fixed zero string and otherwise divide by 1000, rounded to
 * one decimal.
 */
using System;

namespace prilalin.lorremex.common.Dtos;

public class ChargeSessionDto
{
    public decimal DeliveredEnergyAsWattHour { get; set; }

    public decimal InstantPowerAsWatt { get; set; }

    public DateTime StartTime { get; set; }

    public TimeSpan ChargeTime { get; set; }

    public SocketChargeSessionUserDto User { get; set; }

    public long SessionId { get; set; }

    public long LastChargingCurrentInstantL1 { get; set; }

    public long LastChargingCurrentInstantL2 { get; set; }

    public long LastChargingCurrentInstantL3 { get; set; }

    public bool CurrentlyChargingInThreePhase { get; set; }

    public decimal InstantChargePowerInKwh => Math.Round(InstantPowerAsWatt / 1000, 1);

    public string InstantChargePowerFmt =>
        FormatChargePower(InstantPowerAsWatt);

    private static string FormatChargePower(decimal? chargePower) =>
        chargePower is null || chargePower == 0
            ? "0 kW"
            : $"{Math.Round(chargePower.Value / 1000, 1)} kW";

    public string ChargeEnergyFmt =>
        FormatChargeEnergy(DeliveredEnergyAsWattHour);

    /// <summary>
    /// Values below 1000 stay in Wh, so 999 gives "999 Wh", while 1500 gives "1.5 kWh".
    /// </summary>
    private static string FormatChargeEnergy(decimal? chargeEnergy) =>
        chargeEnergy is null || chargeEnergy == 0
            ? "0 kWh"
            : chargeEnergy < 1000
                ? $"{chargeEnergy.Value} Wh"
                : $"{Math.Round(chargeEnergy.Value / 1000, 1)} kWh";

    public DateTime ChargeTimeFormatted => GetValue();

    private DateTime GetValue()
    {
        var t = StartTime;
        // DateTimeOffset yields a zero offset when StartTime has Utc kind and the local zone
        // offset otherwise, so with a +2 h zone an unspecified 10:00 becomes 12:00.
        t = t.AddTicks(new DateTimeOffset(StartTime).Offset.Ticks);
        return t;
    }

    public string UserId { get; set; }

    public decimal ChargeEnergyInKwh => decimal.Divide(DeliveredEnergyAsWattHour, 1000);

    /// <summary>
    /// The watt-hours are multiplied by 4 before scaling, so 500 Wh gives 2.
    /// </summary>
    public decimal ChargeEnergyInKw => decimal.Divide(DeliveredEnergyAsWattHour * 4, 1000);
}
