/*
 * Turns a smart tariff session into a localized description for display, looking each text up by
 * key in the shared Localizator. A missing session reads as a standard session, and converting
 * back is not supported.
 */
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace prilalin.lorremex.Converters;

public class SmartTariffSessionToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
       
        // Null is treated like Regular, so an absent session still shows the standard label.
        if (value == null)
        {                         
            return Localizator.Instance["SessionStandard"]; 
        }

        // The value is expected to be a SmartTariffSessionDto, as the cast requires; each known
        // state maps to its own resource key, and an unrecognized state yields null.
        return  ((SmartTariffSessionDto)value).State switch
        {
            common.Dtos.SmartTariffSessionState.Regular => Localizator.Instance["SessionStandard"],
            common.Dtos.SmartTariffSessionState.Mixed => Localizator.Instance["MixedSession"],
            common.Dtos.SmartTariffSessionState.Optimized => Localizator.Instance["OptimizedSession"],
            _ => null,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
