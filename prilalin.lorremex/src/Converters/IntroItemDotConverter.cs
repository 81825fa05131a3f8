using System.Globalization;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Colour of a page dot of the introduction carousel: blue for the page shown (true), light gray
/// otherwise.
/// </summary>
public class IntroItemDotConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Palette.PrilalinBlue : Palette.PrilalinLightGray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
