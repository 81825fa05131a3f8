/*
 * Keeps one ScheduleDto per weekday for a whole week, along with an observable self-consumption
 * flag. It can flatten the week into EcoScheduleDto records, which ScheduleDto.Create regroups
 * into per-day schedules.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.Dtos;

public partial class WeekSchedulesDto : ObservableObject
{
    /// <summary>
    /// Seeded with all seven days, so the indexer getter finds every DayOfWeek value; each day
    /// starts with no intervals.
    /// </summary>
    private Dictionary<DayOfWeek, ScheduleDto> SchedulesInWeek { get;  set; } = new Dictionary<DayOfWeek, ScheduleDto>()
    {
        {DayOfWeek.Monday, new ScheduleDto{Day = DayOfWeek.Monday}},
        {DayOfWeek.Tuesday, new ScheduleDto{Day = DayOfWeek.Tuesday}},
        {DayOfWeek.Wednesday, new ScheduleDto{Day = DayOfWeek.Wednesday}},
        {DayOfWeek.Thursday, new ScheduleDto{Day = DayOfWeek.Thursday}},
        {DayOfWeek.Friday, new ScheduleDto{Day = DayOfWeek.Friday}},
        {DayOfWeek.Saturday, new ScheduleDto{Day = DayOfWeek.Saturday}},
        {DayOfWeek.Sunday, new ScheduleDto{Day = DayOfWeek.Sunday}},
    };


    [ObservableProperty]
    private bool _selfConsumptionEnabledOutOfTimeSlot;

    public ScheduleDto this[DayOfWeek dayOfWeek]
    {
        get => SchedulesInWeek[dayOfWeek];
        // Replaces the day's entry without checking that value.Day equals the key.
        set => SchedulesInWeek[dayOfWeek]=value;
    }

    /// <summary>
    /// A day counts as active when Start1 is set, whatever its other slots hold; HasAnySchedule
    /// uses the same test.
    /// </summary>
    public List<ScheduleDto> GetActiveSchedules()
        =>SchedulesInWeek.Where(x => x.Value.Start1.HasValue).Select(x => x.Value).ToList();

    /// <summary>
    /// Emits one record per complete pair and takes Day from the dictionary key. Example: a day
    /// with only slots 1 and 3 set yields two records, which ScheduleDto.Create puts back in slots
    /// 1 and 2.
    /// </summary>
    public List<EcoScheduleDto> GetActiveEcoSchedules()
    {
        var result = new List<EcoScheduleDto>();

        foreach (var item in SchedulesInWeek)
        {
            if (item.Value.Start1.HasValue && item.Value.End1.HasValue)
            {
                result.Add(new EcoScheduleDto
                {
                    Day = item.Key,
                    Start = item.Value.Start1.Value,
                    End = item.Value.End1.Value,
                });   
            }

            if (item.Value.Start2.HasValue && item.Value.End2.HasValue)
            {
                result.Add(new EcoScheduleDto()
                {
                    Day = item.Key,
                    Start = item.Value.Start2.Value,
                    End = item.Value.End2.Value,
                });
            }

            if (item.Value.Start3.HasValue && item.Value.End3.HasValue)
            {
                result.Add(new EcoScheduleDto()
                {
                    Day = item.Key,
                    Start = item.Value.Start3.Value,
                    End = item.Value.End3.Value,
                });
            }

        }

        return result;
    }

    public bool HasAnySchedule()
        => SchedulesInWeek.Any(x => x.Value.Start1.HasValue);
}
