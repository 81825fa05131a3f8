using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A state-of-charge percentage as label text, e.g. 80 gives "80 %"; no value gives an empty label.
/// </summary>
public class PercentageToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is null ? string.Empty : $"{value} %";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
