namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// None is zero so a missing choice reads as no update to assign.
/// </summary>
public enum OtaToAssign
{
    None = 0,
    LastPrilalin,
    Cpo,
    CurrentOfWb,
    // Names the app's pages use: the manufacturer's latest firmware, or the operator's.
    Factory = LastPrilalin,
    Prilalin = LastPrilalin,
    SaftCharge = Cpo
}
