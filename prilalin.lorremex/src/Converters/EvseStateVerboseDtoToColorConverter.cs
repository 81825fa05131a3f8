using System.Globalization;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The colour of a charger state (see EvseStateColors), for the state text and, with the parameter
/// EvseStateVerboseDtoToColorParameter.Baloon, for the balloon behind the white state icon; both
/// use the same colour. No state gives gray.
/// </summary>
public class EvseStateVerboseDtoToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is EvseStateVerboseDto dto ? EvseStateColors.For(dto.EvseState) : Palette.PrilalinGray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
