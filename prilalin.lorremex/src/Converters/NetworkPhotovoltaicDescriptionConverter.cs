using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The photovoltaic system of a network: its peak power and phases, e.g. "6 kW - Three-phase", or
/// the localized "No" when there is none.
/// </summary>
public class NetworkPhotovoltaicDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var attribute = (value as NetworkDto)?.NetworkAttributeDto;
        if (attribute is null || !attribute.IsPhotovoltaic)
        {
            return Localizator.Instance["No"];
        }

        var phases = attribute.IsPhotovoltaicThreePhase ? Localizator.Instance["ThreePhase"] : Localizator.Instance["SinglePhase"];
        return $"{Math.Round(attribute.PhotovoltaicPeakPower / 1000.0, 1)} kW - {phases}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
