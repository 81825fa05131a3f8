using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.Features.Wallbox.Block;

public static class WallboxScheduleExtension
{
    /// <summary>
    /// A wallbox set to scheduled access needs at least one time range in its week, or it could
    /// never be used; free and locked access need none. A day counts when its first range has a
    /// start, as in WeekSchedulesDto.GetActiveSchedules.
    /// </summary>
    public static bool SchedulesFullyConfigured(this IWallboxDto wallbox) =>
        !wallbox.WallboxAttribute.Scheduling ||
        wallbox.WallboxAttribute.Schedules.SafeAny(x => x.Start1.HasValue && x.End1.HasValue);
}
