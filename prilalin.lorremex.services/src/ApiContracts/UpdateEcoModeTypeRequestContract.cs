namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Request to change the eco mode. Null fields are left as they are.
/// </summary>
public class UpdateEcoModeTypeRequestContract
{
    /// <summary>
    /// Info about eco schedulings is Scheduled type of eco mode is selected
    /// </summary>
    public EcoScheduleContract[]? EcoSchedule { get; set; }

    /// <summary>
    /// Info about eco slots
    /// </summary>
    public bool? SelfConsumptionEnabledOutOfTimeSlot { get; set; }
}
