using System.Globalization;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Tint of the Bluetooth icon: blue while connected to the wallbox, gray otherwise.
/// </summary>
public class BluetoothIsConnectedToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Palette.PrilalinBlue : Palette.PrilalinGray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
