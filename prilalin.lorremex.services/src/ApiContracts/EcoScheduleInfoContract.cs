namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Tells whether the current moment falls within an eco slot.
/// </summary>
public class EcoScheduleInfoContract
{
    /// <summary>
    /// Info about if current time is in an eco slot
    /// </summary>
    public bool IsInSlot { get; set; }

    /// <summary>
    /// Info about eco schedule
    /// </summary>
    public EcoScheduleContract Schedule { get; set; }

    /// <summary>
    /// Info about network timezone to apply to every abstarct time
    /// </summary>
    public string Timezone { get; set; }
}
