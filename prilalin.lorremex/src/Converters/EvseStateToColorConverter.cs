using System.Globalization;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The text colour of a charger state: green while charging, red on error, yellow while waiting,
/// blue when free, gray otherwise.
/// </summary>
public class EvseStateToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is EVSEState state ? EvseStateColors.For(state) : Palette.PrilalinGray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
