using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Extensions;

public static class EvseExtensions
{
    /// <summary>
    /// The multi-socket family runs Linux, and names its versions software and firmware.
    /// </summary>
    public static bool IsLinux(this IEvse evse) =>
        evse.ProductFamily == ProductFamilies.Urban;

    /// <summary>
    /// A local time of day, as of today, moved to UTC; the result wraps within one day.
    /// </summary>
    public static TimeSpan ToUtc(this TimeSpan localTime) =>
        DateTime.SpecifyKind(DateTime.Today.Add(localTime), DateTimeKind.Local).ToUniversalTime().TimeOfDay;
}
