using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A duration as total hours, minutes and seconds, e.g. 1 day 2 h 3 min 4 s gives "26:03:04"; no
/// value gives "--:--:--".
/// </summary>
public class PrintTimeSpanInHoursMinutesSecondsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan span
            ? $"{(int)span.TotalHours:00}:{span.Minutes:00}:{span.Seconds:00}"
            : "--:--:--";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
