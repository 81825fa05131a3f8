using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Names the internet connection of an Urban wallbox in the app language; an unknown type reads
/// "N/A".
/// </summary>
public class ConnectivityTypeForScenarioToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            ConnectivityTypeForScenario.Ethernet => Localizator.Instance["Ethernet"],
            ConnectivityTypeForScenario.Stick4G => Localizator.Instance["4gStick"],
            ConnectivityTypeForScenario.WiFi => Localizator.Instance["WiFi"],
            _ => Localizator.Instance["NA"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
