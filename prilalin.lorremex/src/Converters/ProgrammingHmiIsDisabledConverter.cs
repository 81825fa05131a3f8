using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether charge programming from the wallbox display (HMI) is off: the opposite of the enabled
/// flag.
/// </summary>
public class ProgrammingHmiIsDisabledConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is not true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
