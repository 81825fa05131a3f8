using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A session date as a short date in the app culture, e.g. 2024-03-05 gives "05/03/2024" in
/// Italian; no date gives an empty text.
/// </summary>
public class DatetimePrilalinCultureConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            DateTime date => date.ToString("d", PrilalinSettings.CurrentCulture),
            DateTimeOffset date => date.DateTime.ToString("d", PrilalinSettings.CurrentCulture),
            _ => string.Empty,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
