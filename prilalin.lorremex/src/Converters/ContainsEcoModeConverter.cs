using System.Globalization;
using System.Collections;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether a list of eco modes contains the eco mode given as parameter, e.g. [SelfConsumption,
/// SmartTariff] with SmartTariff gives true.
/// </summary>
public class ContainsEcoModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is IEnumerable modes && parameter is not null && modes.Cast<object>().Contains(parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
