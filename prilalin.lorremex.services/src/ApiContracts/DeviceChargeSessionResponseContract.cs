namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Marked obsolete with error set to true, so any code that uses it fails to compile.
/// </summary>
[Obsolete("This class is obsolete. Use SocketChargeSessionResponseContract instead.", true)]
public class DeviceChargeSessionResponseContract
{
    #region Properties

    /// <summary>
    /// L'energia legata alla sessione di ricarica
    /// </summary>
    public decimal DeliveredEnergy { get; set; }

    /// <summary>
    /// La potenza della sessione di ricarica 
    /// </summary>
    public decimal InstantPower { get; set; }

    /// <summary>
    /// Offset Unix date in seconds
    /// </summary>
    public long SessionStartTime { get; set; }

    /// <summary>
    /// La durata della sessione di ricarica
    /// </summary>
    public TimeSpan SessionChargeTime { get; set; }

    /// <summary>
    /// Detail of user that charge the vehicle
    /// </summary>
    public DeviceChargeSessionUserContract User { get; set; }

    #endregion
}
