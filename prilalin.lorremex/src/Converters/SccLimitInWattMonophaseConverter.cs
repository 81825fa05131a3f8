using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The charging power of a single-phase wallbox at the typed current limit, at 230 V: 32 (A) gives
/// "7.4 kW". A value that is not a number gives "-- kW".
/// </summary>
public class SccLimitInWattMonophaseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return SccLimit.ToKilowattText(value, 1);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
