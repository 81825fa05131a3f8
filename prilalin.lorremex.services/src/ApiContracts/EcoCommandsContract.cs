using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Eco features and their current state for a single charger.
/// </summary>
public class EcoCommandsContract
{
    /// <summary>
    /// Indicates if the charger has the device management profile, thus supporting eco
    /// </summary>
    public bool IsSupported { get; set; }

    /// <summary>
    /// Informazioni sulla sessione di self consumption
    /// </summary>
    public EcoCommandsInfoContract SelfConsumption { get; set; }

    /// <summary>
    /// Informazioni sulla sessione di scheduled charging
    /// </summary>
    public EcoCommandsInfoContract ScheduledCharging { get; set; }

    /// <summary>
    /// Informazioni sulla sessione di smart tariff charging
    /// </summary>
    public EcoCommandsInfoContract SmartTariff { get; set; }
}

/// <summary>
/// State of one eco feature. CommandPreventingReason explains why CanActivate is false.
/// </summary>
public class EcoCommandsInfoContract
{
    /// <summary>
    /// Info about if it is possible in this moment to update the setting
    /// </summary>
    public bool CanActivate { get; set; }

    /// <summary>
    /// Info about if this type of session is enabled
    /// </summary>
    public bool Activated { get; set; }

    /// <summary>
    /// Info about if there is a reason if it is impossible in this moment to edit this setting
    /// </summary>
    public EnumCommandPreventingReason? CommandPreventingReason { get; set; }

    /// <summary>
    ///  Info about if smart tariff battery status if the charging is blocked because it is not charged enough
    /// </summary>
    public SmartTariffStatusResponseContract? SmartTariffBatteryStatus { get; set; }
}
