using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The charger state in words. An unavailable charger reads "EvseUnavailableState", an error
/// "Error"; a charger waiting for power gives the reason (see EcoModeReasonConverter); every other
/// state the text under "EvseState_" and the state name, e.g. "EvseState_Standby".
/// </summary>
public class EvseStateVerboseDtoToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not EvseStateVerboseDto dto)
        {
            return string.Empty;
        }

        return dto.EvseState switch
        {
            EVSEState.Unavailable => Localizator.Instance["EvseUnavailableState"],
            EVSEState.EVSEError => Localizator.Instance["Error"],
            EVSEState.EVConnectedWaitPower when dto.EVSEChargeSuspReason != EVSEChargeSuspReason.Unknown =>
                new EcoModeReasonConverter().Convert(dto.EVSEChargeSuspReason, targetType, parameter, culture),
            // The first declared name of the state: later members are other names of the same value.
            _ => Localizator.Instance[$"EvseState_{typeof(EVSEState).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).First(f => (EVSEState)f.GetValue(null) == dto.EvseState).Name}"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
