using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A measured current in amperes with one decimal, e.g. 12.34 gives "12.3 A"; a missing or negative
/// reading (no clamp) gives the localized "N/A".
/// </summary>
public class FloatToNaConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return Localizator.Instance["NA"];
        }

        var current = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        return current < 0 || double.IsNaN(current)
            ? Localizator.Instance["NA"]
            : $"{current.ToString("0.0", PrilalinSettings.CurrentCulture)} A";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
