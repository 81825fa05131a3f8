/*
 * Describes one weekly eco-charging slot. It can turn a serialized list of slots into objects and
 * test a moment against those slots.
 */
using prilalin.lorremex.common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace prilalin.lorremex.common.Dtos
{
    public class EcoScheduleDto
    {
        public DayOfWeek Day { get; set; }
        public TimeSpan Start { get; set; }

        public TimeSpan End { get; set; }

        public static IList<EcoScheduleDto> GetSchedule(string? scheduleSerialize)
        {
            var result = new List<EcoScheduleDto>();
            // Any exception thrown while deserializing is swallowed, which leaves the empty list
            // as the result.
            try
            {
                result = JsonHelper.Deserialize<List<EcoScheduleDto>>(scheduleSerialize);
            }
            catch {} 
            return result;
        }
        public static bool OutOfTheSelectedTimeRange(IEnumerable<EcoScheduleDto> attributesEcoSchedule, DateTime utcNow)
        {
            var dayOfWeek = utcNow.DayOfWeek;
            var scheduleDays = attributesEcoSchedule.Where(x => x.Day == dayOfWeek);
            var time = utcNow.TimeOfDay;

            foreach (var scheduleDay in scheduleDays)
            {
                var firstTime = scheduleDay.Start;
                var endTime = scheduleDay.End;

                // Both bounds are inclusive. With a Monday slot from 08:00 to 10:00, Monday at
                // 10:00 is inside and returns false, while 10:00:01 is outside. A slot whose Start
                // is after its End never matches.
                if (time >= firstTime && time <= endTime)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
