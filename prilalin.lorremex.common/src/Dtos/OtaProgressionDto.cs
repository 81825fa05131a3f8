/*
 * Tracks an OTA run: packet count fixed at construction, progression starting at zero and
 * overwritten without range checks.
 */
namespace prilalin.lorremex.common.Dtos;

public class OtaProgressionDto
{
    public int OtaPacketsNumber { get; }
    public decimal Progression { get; private set; }

    public OtaProgressionDto(int otaPacketsNumber)
    {
        OtaPacketsNumber = otaPacketsNumber;
    }

    public void UpdateProgression(decimal progression)
    {
        Progression = progression;
    }
}
