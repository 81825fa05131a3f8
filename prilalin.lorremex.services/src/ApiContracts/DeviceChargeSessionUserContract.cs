namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Marked obsolete with error set to true, so any use fails to compile.
/// </summary>
[Obsolete("This class is obsolete. Use SocketChargeSessionUserContract instead.", true)]
public class DeviceChargeSessionUserContract
{
    #region Properties

    /// <summary>
    /// Email of the user that charge the EV
    /// </summary>
    public string UserEmail { get; set; }

    /// <summary>
    /// name of the user that charge the EV
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// surname of the user that charge the EV
    /// </summary>
    public string UserSurname { get; set; }

    /// <summary>
    /// Rfid name
    /// </summary>
    public string RFIDName { get; set; }

    /// <summary>
    /// Rfid serial number
    /// </summary>
    public string RFIDSerialNumber { get; set; }

    #endregion
}
