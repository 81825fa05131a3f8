/*
 * Pairs a display label with the AC phase line it selects.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Network.Wizard;

public class WiringDto
{
    public string Description { get; set; }

    public AcPhaseLineId Value { get; set; }
}
