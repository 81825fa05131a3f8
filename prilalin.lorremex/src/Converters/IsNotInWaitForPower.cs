using System.Globalization;
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.Converters;

/// <summary>
/// False while the charger waits for power (state EVConnectedWaitPower for any reason but a user
/// pause); the charge buttons are hidden meanwhile. Values: the state, then the suspension reason.
/// </summary>
public class IsNotInWaitForPower : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var waitsForPower = values.Length > 0 && values[0] is EVSEState.EVConnectedWaitPower
            && !(values.Length > 1 && values[1] is EVSEChargeSuspReason.User);
        return !waitsForPower;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
