namespace prilalin.lorremex.common.Dtos.Types;

public enum EcoModeType
{
    Nothing = 0,
    /// <summary>
    /// The trailing numbers give each value; keep them in line if members move.
    /// </summary>
    SelfConsumption,          // 1
    ScheduledCharging,        // 2
    SmartTariff,       // 3
    Scheduled = ScheduledCharging,
    Off = Nothing,
    Schedule = ScheduledCharging,
    // Names the app's pages use for the members above.
    Default = Nothing,
    Dynamic = SelfConsumption,
    CtRel = SelfConsumption,
    CtAbs = SelfConsumption,
}
