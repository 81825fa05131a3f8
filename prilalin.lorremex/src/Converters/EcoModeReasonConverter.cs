using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Why a charger waits for power, in words: dynamic power management, self consumption, a charge
/// schedule, the smart tariff, temperature, or a user pause.
/// </summary>
public class EcoModeReasonConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            EVSEChargeSuspReason.DynamicPM => Localizator.Instance["DynamicPowerManagement"],
            EVSEChargeSuspReason.SelfConsumption => Localizator.Instance["SelfConsumption"],
            EVSEChargeSuspReason.ScheduledCharging => Localizator.Instance["Scheduled"],
            EVSEChargeSuspReason.SmartTariff => Localizator.Instance["SmartTariff"],
            EVSEChargeSuspReason.Thermal => Localizator.Instance["Thermal"],
            EVSEChargeSuspReason.User => Localizator.Instance["Pause"],
            _ => Localizator.Instance["NA"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
