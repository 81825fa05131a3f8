/*
 * Links a vehicle's uid to its attributes.
 */
namespace prilalin.lorremex.common.Dtos;
public class VehicleDto
{
    public string Uid { get; set; }
    public VehicleAttributesDto Attributes { get; set; }

    /// <summary>
    /// Attributes must be non-null; the copy gets its own attributes and settings list.
    /// </summary>
    public VehicleDto CreateDeepCopy()
    {
        var copy = (VehicleDto)MemberwiseClone();
        copy.Attributes = Attributes.CreateDeepCopy();
        return copy;
    }
}
