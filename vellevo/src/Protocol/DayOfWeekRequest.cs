/*
 * Request holding a single day of the week; it carries no response status.
 */
namespace vellevo.Protocol;

public class DayOfWeekRequest
{
    public DayOfWeek day { get; set; }

}
