using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when an Urban wallbox reaches the internet over Wi-Fi.
/// </summary>
public class HasToShowWifiIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is ConnectivityTypeForScenario.WiFi;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
