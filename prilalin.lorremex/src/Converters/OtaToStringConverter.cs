using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Joins the two firmware versions of a device (ESP32, then STM) into one line, e.g. "1.4.0 -
/// 2.1.3"; a missing version is left out.
/// </summary>
public class OtaToStringConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var versions = values.OfType<string>().Where(v => !string.IsNullOrWhiteSpace(v));
        return string.Join(" - ", versions);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
