using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The padlock of a free (true, open) or blocked (closed) charger.
/// </summary>
public class AccessibilityToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? "ico_block_open.png" : "ico_block_close.png";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
