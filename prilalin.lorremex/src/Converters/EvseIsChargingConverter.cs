using System.Globalization;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True while the charger state (a state or a state DTO) is Charging.
/// </summary>
public class EvseIsChargingConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            EVSEState state => state.IsCharging(),
            EvseStateDto dto => dto.EvseState.IsCharging(),
            _ => false,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
