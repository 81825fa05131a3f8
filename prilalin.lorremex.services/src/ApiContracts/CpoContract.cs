namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Charge point operator, along with the firmware versions linked to it.
/// </summary>
public class CpoContract
{
    #region Properties

    /// <summary>
    /// Cpo code OCPI
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Label to use in UI
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Firmware versions that apply to this operator.
    /// </summary>
    public OtaLiteContract[] Otas { get; set; }

    /// <summary>
    /// Tells the app whether to offer this operator in the UI.
    /// </summary>
    public bool Visible { get; set; }

    #endregion
}
