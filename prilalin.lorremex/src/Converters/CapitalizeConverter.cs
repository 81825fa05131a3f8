using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Upper-cases the first letter of a text in the app culture, e.g. "lunedì" gives "Lunedì".
/// </summary>
public class CapitalizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string;
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        return char.ToUpper(text[0], PrilalinSettings.CurrentCulture) + text.Substring(1);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
