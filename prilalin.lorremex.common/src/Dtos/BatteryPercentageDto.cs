/*
 * Holds one battery percentage both as an integer and as a string.
 */
namespace prilalin.lorremex.common.Dtos;

public class BatteryPercentageDto
{
    public int PercentageInt { get; set; }

    public string PercentageString { get; set; }
}
