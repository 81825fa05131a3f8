/*
 * Clamps a bound double into the 0 to 1 range for progress display.
 */
using System.Globalization;

namespace prilalin.lorremex.Converters
{
    public class ProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 1.4 gives 1 and -0.2 gives 0; the value must be a boxed double.
            return Math.Max(0, Math.Min(1, (double)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value as a double without clamping it.
            return System.Convert.ToDouble(value);
        }
    }
}
