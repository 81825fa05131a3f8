/*
 * Battery percentages at session start and now, as floats.
 */
namespace prilalin.lorremex.common.Dtos;
public class StateOfChargeResponseDto
{
    public float InitialBatteryPercentage { get; set; }
    public float CurrentBatteryPercentage { get; set; }

}
