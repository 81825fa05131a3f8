/*
 * Builds a label that counts the wallboxes in a bound DeviceVersionDto sequence, joining the
 * number with a localized singular or plural word. Any value that is not such a sequence,
 * including null, raises an exception.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace prilalin.lorremex.Converters;

internal class WallboxesToUpdateLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is IEnumerable<DeviceVersionDto> wallboxes)
        {
            var wallboxCount = wallboxes.Count();

            // Only exactly one uses the singular key; zero and larger counts take the plural, so
            // an empty sequence gives "0" followed by the Wallboxes text.
            if (wallboxCount != 1)
            {
                return $"{wallboxCount} {Localizator.Instance["Wallboxes"]}";
            }
            else
            {
                return "1 " + Localizator.Instance["Wallbox"];
            }
        }

        throw new Exception("Bad value passed to converter");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
