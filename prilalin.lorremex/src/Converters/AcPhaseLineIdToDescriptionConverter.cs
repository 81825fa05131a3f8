using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The supply phase a wallbox line is wired to, as "L1", "L2" or "L3"; an unconnected line reads
/// "N/A".
/// </summary>
public class AcPhaseLineIdToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            AcPhaseLineId.PhaseL1 => "L1",
            AcPhaseLineId.PhaseL2 => "L2",
            AcPhaseLineId.PhaseL3 => "L3",
            _ => Localizator.Instance["NA"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
