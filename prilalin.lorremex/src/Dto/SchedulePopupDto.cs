/*
 * Holds a set of schedules and two flags. CanSaveEmpty starts as true and HasErrors as false
 * unless a caller sets them.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    public class SchedulePopupDto
    {
        public IEnumerable<ScheduleDto> Schedules { get; set; }

        public bool CanSaveEmpty { get; set; } = true;

        public bool HasErrors { get; set; }
    }
}
