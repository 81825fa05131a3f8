using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The network energy cost is stored multiplied by a thousand; 250 is shown as "0.25 €/kWh" in the
/// app culture. No value shows "-- €/kWh".
/// </summary>
public class NetworkCostToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return "-- €/kWh";
        }

        var cost = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) / 1000m;
        return $"{cost.ToString("0.00#", PrilalinSettings.CurrentCulture)} €/kWh";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
