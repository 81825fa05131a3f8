using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A current in milliamperes as amperes with one decimal, e.g. 16000 gives "16 A" and 6500 "6.5 A".
/// </summary>
public class CurrentToAmperConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return string.Empty;
        }

        var amperes = System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / 1000.0;
        return $"{Math.Round(amperes, 1).ToString(PrilalinSettings.CurrentCulture)} A";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
