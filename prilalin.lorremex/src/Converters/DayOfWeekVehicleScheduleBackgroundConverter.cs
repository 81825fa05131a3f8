using System.Globalization;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Background of a weekday in the vehicle schedule: light blue for the selected day (true), none
/// otherwise.
/// </summary>
public class DayOfWeekVehicleScheduleBackgroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Palette.PrilalinLightBlue : Palette.PrilalinTransparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
