using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The maximum current of an installation in amperes, e.g. 32 gives "32 A".
/// </summary>
public class MaxInstallationCurrentConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is null ? string.Empty : $"{value} A";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
