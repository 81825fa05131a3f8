/*
 * Formats a byte count with a binary unit. It divides by 1024 until the value is below that or the
 * largest unit is reached, then rounds to one decimal in the app culture.
 */
using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A file size in bytes in readable units, e.g. 1536 gives "1.5 KB" and 2621440 "2.5 MB".
/// </summary>
public class FileByteSizeToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
        {
            return string.Empty;
        }

        var bytes = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        var units = new[] { "B", "KB", "MB", "GB" };
        var unit = 0;
        // The unit bound caps at GB. For example, 2^41 bytes gives "2048 GB", while 2621440
        // divides twice to 2.5 and reads "2.5 MB".
        while (bytes >= 1024 && unit < units.Length - 1)
        {
            bytes /= 1024;
            unit++;
        }

        return $"{Math.Round(bytes, 1).ToString(PrilalinSettings.CurrentCulture)} {units[unit]}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
