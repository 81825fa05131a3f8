using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A duration or time of day as total hours and minutes, e.g. 1 h 5 min gives "01:05" and 26 h
/// gives "26:00". Without a value the text is empty, or "--:--" when the parameter is True (a
/// picker that still needs a time).
/// </summary>
public class PrintTimeSpanInHoursMinutesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is TimeSpan span)
        {
            return $"{(int)span.TotalHours:00}:{span.Minutes:00}";
        }

        return bool.TryParse(parameter?.ToString(), out var placeholder) && placeholder ? "--:--" : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
