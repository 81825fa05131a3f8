using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A day of the week as its full name in the app culture, e.g. DayOfWeek.Monday gives "lunedì" in
/// Italian.
/// </summary>
public class DatetimeDayOfWeekConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is DayOfWeek day ? PrilalinSettings.CurrentCulture.DateTimeFormat.GetDayName(day) : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
