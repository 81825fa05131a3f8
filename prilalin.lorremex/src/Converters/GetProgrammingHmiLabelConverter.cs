using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The state of charge programming from the wallbox display (HMI) in words: "Enabled" or
/// "Disabled".
/// </summary>
public class GetProgrammingHmiLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Localizator.Instance["Enabled"] : Localizator.Instance["Disabled"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
