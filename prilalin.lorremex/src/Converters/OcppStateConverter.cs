using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The OCPP connection state as "OCPP: " and the state, e.g. "OCPP: Connected"; the state word is
/// the localized text under the enum member name (Connected, Connecting, Disconnected).
/// </summary>
public class OcppStateConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is null ? string.Empty : $"{Localizator.Instance["OCPP"]}: {Localizator.Instance[value.ToString()]}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
