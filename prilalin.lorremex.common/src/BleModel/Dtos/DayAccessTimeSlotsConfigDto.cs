/*
 * Holds one access time slot as separate hour and minute numbers for its start and stop. GetConfig
 * builds these slots from a ScheduleDto. It reads the schedule's three optional start/end pairs in
 * order and adds one slot for each pair whose start is set, so the list holds zero to three
 * entries.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.common.BleModel.Dtos
{
    public class DayAccessTimeSlotsConfigDto
    {
        public uint StartHours { get; set; }

        public uint StartMinutes { get; set; }

        public uint StopHours { get; set; }

        public uint StopMinutes { get; set; }

        /// <summary>
        /// Each number comes from formatting the time with "hh" or "mm" and parsing the two digits.
        /// For example, a start of 08:30 and an end of 12:00 give StartHours 8, StartMinutes 30,
        /// StopHours 12 and StopMinutes 0.
        /// </summary>
        public static IList<DayAccessTimeSlotsConfigDto> GetConfig(ScheduleDto scheduleDto)
        {
            var times = new List<DayAccessTimeSlotsConfigDto>();

            // A null schedule yields an empty list, not null.
            if (scheduleDto != null)
            {
                if (scheduleDto.Start1 != null)
                {
                    // Only the start is tested here; an end that is null formats to null, and
                    // uint.Parse then throws.
                    times.Add(new DayAccessTimeSlotsConfigDto()
                    {
                        StartHours = uint.Parse((scheduleDto.Start1)?.ToString("hh")),
                        StartMinutes = uint.Parse((scheduleDto.Start1)?.ToString("mm")),
                        StopHours = uint.Parse((scheduleDto.End1)?.ToString("hh")),
                        StopMinutes = uint.Parse((scheduleDto.End1)?.ToString("mm"))
                    });
                }

                // The second slot is added even when the first is unset, so list positions need
                // not match slot numbers.
                if (scheduleDto.Start2 != null)
                {
                    times.Add(new DayAccessTimeSlotsConfigDto()
                    {
                        StartHours = uint.Parse((scheduleDto.Start2)?.ToString("hh")),
                        StartMinutes = uint.Parse((scheduleDto.Start2)?.ToString("mm")),
                        StopHours = uint.Parse((scheduleDto.End2)?.ToString("hh")),
                        StopMinutes = uint.Parse((scheduleDto.End2)?.ToString("mm"))
                    });
                }

                if (scheduleDto.Start3 != null)
                {
                    times.Add(new DayAccessTimeSlotsConfigDto()
                    {
                        StartHours = uint.Parse((scheduleDto.Start3)?.ToString("hh")),
                        StartMinutes = uint.Parse((scheduleDto.Start3)?.ToString("mm")),
                        StopHours = uint.Parse((scheduleDto.End3)?.ToString("hh")),
                        StopMinutes = uint.Parse((scheduleDto.End3)?.ToString("mm"))
                    });
                }
            }

            return times;
        }
    }
}
