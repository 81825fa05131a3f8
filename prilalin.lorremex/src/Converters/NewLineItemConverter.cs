using System.Globalization;
using System.Collections;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A list of texts as one text, one item per line; a single text is kept as it is.
/// </summary>
public class NewLineItemConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            null => string.Empty,
            string text => text,
            IEnumerable items => string.Join(Environment.NewLine, items.Cast<object>()),
            _ => value.ToString(),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
