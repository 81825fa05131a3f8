/*
 * Carries an OCPP mode flag, a server string and per-socket OCPP ids for a patch.
 */
using System.Collections.Generic;

namespace prilalin.lorremex.common.Dtos;

public class PatchEvseOcppDto
{
    public bool IsOcppMode { get; set; }
    public string OcppServer { get; set; }
    public IEnumerable<PatchOcppSocketDto> Sockets { get; set; }
}
