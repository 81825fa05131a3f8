namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Zero means the line is not wired; 1 to 3 map to the supply phases.
/// </summary>
public enum AcPhaseLineId
{
    Unconnected = 0,
    PhaseL1 = 1,
    PhaseL2 = 2,
    PhaseL3 = 3,
    // Names the BLE layer uses for the lines above.
    L1 = PhaseL1,
    L2 = PhaseL2,
    L3 = PhaseL3,
    None = Unconnected,
}
