/*
 * Copies the three per-phase charger maximum currents from a PhasesCurrentDto into the wallbox's
 * grid maximum currents, multiplying each by 1000.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Helpers;

public static class CurrentHelper
{ 
    internal static void BuildGridPhases(IWallboxDto wallboxDto, PhasesCurrentDto phasesDto)
    {
        // Example: a value of 16 is stored as 16000.
        wallboxDto.WallboxAttribute.GridMaxCurrentL1 = phasesDto.ChargersMaxCurrentL1 * 1000;
        wallboxDto.WallboxAttribute.GridMaxCurrentL2 = phasesDto.ChargersMaxCurrentL2 * 1000;
        wallboxDto.WallboxAttribute.GridMaxCurrentL3 = phasesDto.ChargersMaxCurrentL3 * 1000;
    }
}
