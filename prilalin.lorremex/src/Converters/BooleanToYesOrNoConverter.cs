/*
 * Shows a bool as the localized Yes or No, looked up on each call; display-only.
 */
using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// true gives the localized "Yes", anything else "No".
/// </summary>
public class BooleanToYesOrNoConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed true matches, so false, null or a non-bool value all give No.
        return value is true ? Localizator.Instance["Yes"] : Localizator.Instance["No"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
