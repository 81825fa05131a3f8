using System.Globalization;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The icon inside the state balloon of a wallbox: a battery while charging, a padlock while
/// waiting for authorization, a clock while paused by a schedule, a warning on error.
/// </summary>
public class EvseStateVerboseDtoToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not EvseStateVerboseDto dto)
        {
            return "ico_not_connected.png";
        }

        return dto.EvseState switch
        {
            EVSEState.Charging => "ico_battery_half.png",
            EVSEState.EVConnectedWaitAuth => "ico_padlock_close.png",
            EVSEState.ScheduledPause or EVSEState.SmartTariffPause => "ico_schedule.png",
            EVSEState.EVSEError or EVSEState.Unavailable => "ico_danger.png",
            EVSEState.Standby => "ico_check.png",
            EVSEState.Unknown => "ico_not_connected.png",
            _ => "ico_power.png",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
