/*
 * Holds one weekday's schedule as up to three start/end time pairs, where a pair counts only when
 * both of its bounds are set. Create and AddAllSchedule fold a flat list of per-interval
 * EcoScheduleDto records into one ScheduleDto per day, the reverse of
 * WeekSchedulesDto.GetActiveEcoSchedules. Ordered sorts the pairs in place by start time, and
 * IsInsideSchedule tests a moment against them. IntervalsLabel and GetConfig render the pairs as
 * text, while GetUtc and GetValues return new copies.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.Dtos
{
    public class ScheduleDto
    {
        public DayOfWeek Day { get; set; }
        public TimeSpan? Start1 { get; set; }
        public TimeSpan? End1 { get; set; }
        public TimeSpan? Start2 { get; set; }
        public TimeSpan? End2 { get; set; }
        public TimeSpan? Start3 { get; set; }
        public TimeSpan? End3 { get; set; }

        /// <summary>
        /// Joins only complete pairs, with hours unpadded, e.g. 8:00-12:00,14:00-18:00. The second
        /// and third pairs get a leading comma whether or not an earlier pair was written.
        /// </summary>
        public string IntervalsLabel
        {
            get
            {
                var label = string.Empty;

                if (Start1 is not null)
                {
                    if (End1 is not null)
                    {
                        label += (Start1.Value.ToString(@"%h\:mm") + "-" + End1.Value.ToString(@"%h\:mm"));

                    }
                }

                if (Start2 is not null)
                {
                    if (End2 is not null)
                    {
                        label += ("," + Start2.Value.ToString(@"%h\:mm") + "-" + End2.Value.ToString(@"%h\:mm"));

                    }
                }
            
                if (Start3 is not null)
                {
                    if (End3 is not null)
                    {
                        label += ("," + Start3.Value.ToString(@"%h\:mm") + "-" + End3.Value.ToString(@"%h\:mm"));
                    }
                }

                return label;

            }
            
        }

        /// <summary>
        /// Always prints all three pairs after the day name taken from
        /// PrilalinSettings.CurrentCulture. A null bound formats as empty text, and hh pads hours
        /// to two digits.
        /// </summary>
        public string GetConfig()
        {
            return
                $"{PrilalinSettings.CurrentCulture.DateTimeFormat.GetDayName(Day)} :  {Start1:hh\\:mm} - {End1:hh\\:mm}, {Start2:hh\\:mm} - {End2:hh\\:mm}, {Start3:hh\\:mm} - {End3:hh\\:mm}";
        }

        /// <summary>
        /// Sorts the pairs by start time in place with three compare-and-swap steps and returns
        /// this same instance. A comparison involving null is false, so an unset start never moves.
        /// Example: starts 14:00, 8:00, 10:00 are unchanged by the first step, become 8:00, 14:00,
        /// 10:00 after the second and 8:00, 10:00, 14:00 after the third.
        /// </summary>
        public ScheduleDto Ordered()
        {
            if (Start3 < Start2)
            {
                (Start2, End2, Start3, End3) = (Start3, End3, Start2, End2);
            }
        
            if (Start2 < Start1)
            {
                (Start1, End1, Start2, End2) = (Start2, End2, Start1, End1);
            }
        
            if (Start3 < Start2)
            {
                (Start2, End2, Start3, End3) = (Start3, End3, Start2, End2);
            }
        
            return this;
        }

        /// <summary>
        /// True when the date falls on Day and its time of day lies in a complete pair. Pairs are
        /// checked in slot order, with the end widened by one minute and both bounds inclusive.
        /// Example: End1 17:00 accepts 17:01:00 but not 17:01:30. A pair whose end is before its
        /// start, such as 22:00-02:00, never matches.
        /// </summary>
        public bool IsInsideSchedule(DateTime date)
        {
            if (date.DayOfWeek != Day)
            {
                return false;
            }
        
            if (Start1.HasValue && End1.HasValue)
            {
                var endDate = End1.Value.Add(TimeSpan.FromMinutes(1));
        
                if (date.TimeOfDay >= Start1.Value && date.TimeOfDay <= endDate)
                {
                    return true;
                }
        
            }
        
            if (Start2.HasValue && End2.HasValue)
            {
                var endDate = End2.Value.Add(TimeSpan.FromMinutes(1));
                if (date.TimeOfDay >= Start2.Value && date.TimeOfDay <= endDate)
                {
                    return true;
                }
            }
        
            if (Start3.HasValue && End3.HasValue)
            {
                var endDate = End3.Value.Add(TimeSpan.FromMinutes(1));

                if (date.TimeOfDay >= Start3.Value && date.TimeOfDay <= endDate)
                {   
                    return true;
                }
            }
        
            return false;
        }

        /// <summary>
        /// Returns a new instance for the same day. Each bound that is set goes through ToUtc, and
        /// null bounds stay null.
        /// </summary>
        public ScheduleDto GetUtc()
        {
            return new ScheduleDto
            {
                Day = Day,
                Start1 = Start1 == null ? null : Start1.Value.ToUtc(),
                Start2 = Start2 == null ? null : Start2.Value.ToUtc(),
                Start3 = Start3 == null ? null : Start3.Value.ToUtc(),
                
                End1 = End1 == null ? null : End1.Value.ToUtc(),
                End2 = End2 == null ? null :  End2.Value.ToUtc(),
                End3 = End3 == null ? null :  End3.Value.ToUtc()
            };
        }

        /// <summary>
        /// Copies the six bounds into a new instance. Day is not assigned, so it keeps the default
        /// DayOfWeek value, Sunday.
        /// </summary>
        public ScheduleDto GetValues()
        {
            return new ScheduleDto
            {
                Start1 = Start1 == null ? null : Start1.Value,
                Start2 = Start2 == null ? null : Start2.Value,
                Start3 = Start3 == null ? null : Start3.Value,
                
                End1 = End1 == null ? null : End1.Value,
                End2 = End2 == null ? null :  End2.Value,
                End3 = End3 == null ? null :  End3.Value
            };
        }

        /// <summary>
        /// Null input gives an empty list. Otherwise entries are grouped by Day in order of first
        /// appearance, and each group becomes at most one ScheduleDto.
        /// </summary>
        public static List<ScheduleDto> Create(IEnumerable<EcoScheduleDto>? ecoSchedules)
        {
            if (ecoSchedules is null)
            {
                return new List<ScheduleDto>();
            }
            
            var result = new List<ScheduleDto>();

            var groupedSchedules = ecoSchedules.GroupBy(g => g.Day);
            foreach (var group in groupedSchedules)
            {
                var allSchedule = AddAllSchedule(group.ToList(), group.Count());
                result.AddRange(allSchedule);
            }
            
            return result;
        }

        /// <summary>
        /// Fills slots from the group's first one to three entries in input order and takes Day
        /// from the first entry. Example: Monday 8:00-12:00 and 14:00-18:00 become Start1/End1 and
        /// Start2/End2. A count outside 1 to 3 matches no case, and that day is left out.
        /// </summary>
        private static IEnumerable<ScheduleDto> AddAllSchedule(IReadOnlyList<EcoScheduleDto> schedulesToAdd, int numberOfSchedulesPerDay)
        {
            var result = new List<ScheduleDto>();
            
            switch (numberOfSchedulesPerDay)
            {
                case 1:
                    result.Add(new ScheduleDto
                    {
                        Day = schedulesToAdd[0].Day,
                        Start1 = schedulesToAdd[0].Start,
                        End1 = schedulesToAdd[0].End,
                    });
                    break;
                case 2:
                    result.Add(new ScheduleDto
                    {
                        Day = schedulesToAdd[0].Day,
                        Start1 = schedulesToAdd[0].Start,
                        End1 = schedulesToAdd[0].End,
                        Start2 = schedulesToAdd[1].Start,
                        End2 = schedulesToAdd[1].End,
                    });
                    break;
                case 3:
                    result.Add(new ScheduleDto
                    {
                        Day = schedulesToAdd[0].Day,
                        Start1 = schedulesToAdd[0].Start,
                        End1 = schedulesToAdd[0].End,
                        Start2 = schedulesToAdd[1].Start,
                        End2 = schedulesToAdd[1].End,
                        Start3 = schedulesToAdd[2].Start,
                        End3 = schedulesToAdd[2].End,
                    });
                    break;
            }

            return result;
        }
    }
}
