using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether the network follows the ARERA rules, as the localized "Yes" or "No".
/// </summary>
public class NetworkAreraDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var attribute = (value as NetworkDto)?.NetworkAttributeDto;
        return attribute is { Arera: true } ? Localizator.Instance["Yes"] : Localizator.Instance["No"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
