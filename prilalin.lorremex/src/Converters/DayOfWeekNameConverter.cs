using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A day of the week as its short name in the app culture, e.g. DayOfWeek.Monday gives "Mon" in
/// English.
/// </summary>
public class DayOfWeekNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is DayOfWeek day ? PrilalinSettings.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day) : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
