using System.Collections;
using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The opposite of IsNullOrEmptyConverter: true for a non-empty text, a non-empty collection or any
/// other object.
/// </summary>
public class IsNotNullOrEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            null => false,
            string text => text.Length > 0,
            ICollection collection => collection.Count > 0,
            _ => true,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
