using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The cost of a session in euros with two decimals in the app culture, e.g. 2.5 gives "2.50 €"; no
/// cost gives "-- €".
/// </summary>
public class SmartTariffSessionToCostConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is null
            ? "-- €"
            : $"{System.Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString("0.00", PrilalinSettings.CurrentCulture)} €";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
