/*
 * One time zone as an id and its display name.
 */
namespace prilalin.lorremex.common.Dtos;

public class TimeZoneDto
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}
