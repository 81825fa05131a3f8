/*
 * Bundles an OTA assignment, a CPO record and a changed flag into one object, built through the
 * static Create factory because the constructor is private.
 */
namespace prilalin.lorremex.common.Dtos;

public class OcppConfigurationDto
{
    public OtaToAssign OtaToAssign { get; set; }
    public CpoDto CpoDto { get; set; }
    public bool OcppConfigurationChanged { get; set; }

    private OcppConfigurationDto(OtaToAssign otaToAssign, CpoDto cpoDto, bool ocppConfigurationChanged)
    {
        OtaToAssign = otaToAssign;
        CpoDto = cpoDto;
        OcppConfigurationChanged = ocppConfigurationChanged;
    }
    /// <summary>
    /// Passes its arguments through unchanged, with no null checks.
    /// </summary>
    public static OcppConfigurationDto Create(OtaToAssign otaToAssign, CpoDto cpoDto, bool ocppConfigurationChanged)
    {
        return new OcppConfigurationDto(otaToAssign, cpoDto, ocppConfigurationChanged);
    }
}
