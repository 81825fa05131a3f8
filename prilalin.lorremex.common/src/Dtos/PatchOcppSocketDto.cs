/*
 * Links a socket serial number to its OCPP id.
 */
namespace prilalin.lorremex.common.Dtos;

public class PatchOcppSocketDto
{
    public string SerialNumber { get; set; }
    public string OcppId { get; set; }
}
