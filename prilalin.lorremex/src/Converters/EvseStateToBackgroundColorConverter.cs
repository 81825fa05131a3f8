using System.Globalization;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A pale tint of the state colour (see EvseStateColors) behind the dashboard state panel.
/// </summary>
public class EvseStateToBackgroundColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is EVSEState state ? EvseStateColors.For(state).WithAlpha(0.12f) : Palette.PrilalinTransparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
