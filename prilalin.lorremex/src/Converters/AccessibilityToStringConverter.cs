using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether a charger is free to use (true) or blocked, in words: "FreeCharger" or
/// "BlockedCharging".
/// </summary>
public class AccessibilityToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Localizator.Instance["FreeCharger"] : Localizator.Instance["BlockedCharging"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
