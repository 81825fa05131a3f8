/*
 * Holds three per-phase current values, which only the static factories can set, since the
 * constructor is private and the properties are read-only.
 */
namespace prilalin.lorremex.common.Dtos;

public class PhasesCurrentDto
{
    private PhasesCurrentDto(uint chargersMaxCurrentL1, uint chargersMaxCurrentL2, uint chargersMaxCurrentL3)
    {
        ChargersMaxCurrentL1 = chargersMaxCurrentL1;
        ChargersMaxCurrentL2 = chargersMaxCurrentL2;
        ChargersMaxCurrentL3 = chargersMaxCurrentL3;
    }

    public uint ChargersMaxCurrentL1 { get; }
    public uint ChargersMaxCurrentL2 { get; }
    public uint ChargersMaxCurrentL3 { get; }

    public static PhasesCurrentDto CreateForThreePhase(uint power)
    {
        // Unsigned integer division truncates, so 7000 gives 7000 / 690 = 10 on each phase, and 0
        // gives 0.
        var phaseValue = power / (230 * 3);
        return new PhasesCurrentDto( phaseValue, phaseValue, phaseValue);
    }

    public static PhasesCurrentDto CreateForMonoPhase(uint power)
    {
        // Puts everything on L1, truncated: 7000 / 230 = 30, while L2 and L3 stay 0.
        return new PhasesCurrentDto(power / 230, 0, 0);
    }

    public static PhasesCurrentDto CreateWithPhases(uint l1Current, uint l2Current, uint l3Current)
    {
        return new PhasesCurrentDto(l1Current, l2Current, l3Current);
    }
}
