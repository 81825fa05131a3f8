using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The operating mode of a wallbox in words, from the localization: standalone, master, slave,
/// dynamic power management, self consumption, local master or local slave.
/// </summary>
public class OperatingModeToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            EVSEOperationgMode.StandaloneStaticMode => Localizator.Instance["Standalone"],
            EVSEOperationgMode.MasterMode => Localizator.Instance["Master"],
            EVSEOperationgMode.SlaveMode => Localizator.Instance["Slave"],
            EVSEOperationgMode.StandaloneDynamicMode => Localizator.Instance["DynamicPowerManagement"],
            EVSEOperationgMode.SelfConsumptionMode => Localizator.Instance["SelfConsumption"],
            EVSEOperationgMode.LocalMasterStaticMode => Localizator.Instance["LocalMaster"],
            EVSEOperationgMode.LocalSlaveStaticMode => Localizator.Instance["LocalSlave"],
            _ => Localizator.Instance["NA"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
