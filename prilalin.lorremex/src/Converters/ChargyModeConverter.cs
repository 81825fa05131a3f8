using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The charging mode of a Chargy wallbox: "Mode 2" when mode 2 is on (true), "Mode 3" otherwise.
/// </summary>
public class ChargyModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? "Mode 2" : "Mode 3";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
