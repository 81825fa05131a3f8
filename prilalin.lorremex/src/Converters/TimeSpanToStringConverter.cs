using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A time of day as "HH:mm", e.g. 7 h 30 min gives "07:30"; no value gives an empty text.
/// </summary>
public class TimeSpanToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan span ? span.ToString(@"hh\:mm", CultureInfo.InvariantCulture) : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
