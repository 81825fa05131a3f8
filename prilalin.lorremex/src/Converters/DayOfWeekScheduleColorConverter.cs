using System.Globalization;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Colour of a weekday in a schedule: blue when the day has a time slot (true), gray otherwise.
/// </summary>
public class DayOfWeekScheduleColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Palette.PrilalinBlue : Palette.PrilalinGray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
