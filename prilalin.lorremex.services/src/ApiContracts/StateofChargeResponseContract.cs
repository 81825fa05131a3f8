/*
 * Holds initial and current battery percentages as floats.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class StateofChargeResponseContract
{
	public float InitialBatteryPercentage { get; set; }
	public float CurrentBatteryPercentage { get; set; }
}
