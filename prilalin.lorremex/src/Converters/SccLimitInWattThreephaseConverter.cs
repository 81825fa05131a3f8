using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The charging power of a three-phase wallbox at the typed current limit per phase, at 230 V: 32
/// (A) gives "22.1 kW". A value that is not a number gives "-- kW".
/// </summary>
public class SccLimitInWattThreephaseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return SccLimit.ToKilowattText(value, 3);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
