/*
 * Pairs a vehicle uid with its attributes.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class VehicleContract
{
	public string Uid { get; set; }
	public VehicleAttributesContract Attributes { get; set; }
}
