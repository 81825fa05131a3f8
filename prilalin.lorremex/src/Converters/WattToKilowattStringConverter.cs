/*
 * Formats a watt count as kilowatts rounded to one decimal with a " kW" suffix, falling back to "0
 * kW" when the value cannot be converted.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Converters
{
    public class WattToKilowattStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The unboxing cast needs a boxed uint: 2340 gives 2.34, which rounds to 2.3,
                // while null or a boxed int throws and falls into the catch.
                double resultValue = ((uint)value / 1000.0);
                return $"{Math.Round(resultValue, 1)} kW";
            }
            catch (Exception)
            {
                return "0 kW";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
