using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The grid phases of a network in words: true gives the localized "Three-phase", false "Single-
/// phase".
/// </summary>
public class EVSEIsThreePhaseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Localizator.Instance["ThreePhase"] : Localizator.Instance["SinglePhase"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
