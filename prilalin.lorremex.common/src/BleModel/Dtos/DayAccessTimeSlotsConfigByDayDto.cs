/*
 * Pairs a DayOfWeek with the access time slots set for that day.
 */
namespace prilalin.lorremex.common.BleModel.Dtos
{
    public class DayAccessTimeSlotsConfigByDayDto
    {
        public DayOfWeek Day { get; set; }

        public IEnumerable<DayAccessTimeSlotsConfigDto> AccessTimesSlotsConfig { get; set; }
    }
}
