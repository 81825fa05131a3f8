/*
 * Describes a vehicle by name, a kWh figure stored as a long, and its per-day charge settings.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class VehicleAttributesContract
{
	public string Name { get; set; }
	public long Kwh { get; set; }
	public List<VehicleChargeSettingContract> VehicleChargeSettings { get; set; }
}
