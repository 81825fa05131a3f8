/*
 * Carries STM and ESP version strings plus an update timestamp.
 */
using System;

namespace prilalin.lorremex.common.Dtos;

public class PatchEvseOtaDto
{
    public string StmVersion { get; set; } = default!;
    public string EspVersion { get; set; } = default!;
    public DateTime Updated { get; set; }
}
