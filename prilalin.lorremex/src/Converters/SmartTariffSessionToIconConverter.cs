/*
 * Picks an image file name for a smart tariff session so a binding can show an icon for its state.
 * Null input and any state other than Mixed or Optimized get the half-battery icon, so the result
 * is never null.
 */
using prilalin.lorremex.common.Dtos;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace prilalin.lorremex.Converters
{
    public class SmartTariffSessionToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Shared default used for null input, for Regular and for the fallback arm.
            string regularIcon = "ico_battery_half.png";

            if (value == null)
            {
                return regularIcon;
            }

            // Mixed and Optimized each get a dedicated image, while the discard arm keeps unknown
            // states on the default icon.
            return ((SmartTariffSessionDto)value).State switch
            {
                common.Dtos.SmartTariffSessionState.Regular => regularIcon,
                common.Dtos.SmartTariffSessionState.Mixed => "ico_smart_tariff_session_state_ambiguous.png",
                common.Dtos.SmartTariffSessionState.Optimized => "ico_smart_tariff_session_state_choerent.png",
                _ => regularIcon,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
