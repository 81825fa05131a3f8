using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when the wallbox type code (device profile) is a Share or Home model, the ones with an RFID
/// reader: DS01, DT01, DS02, DT02.
/// </summary>
public class IsWallboxTypeDbShareOrDbHomeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is "DS01" or "DT01" or "DS02" or "DT02";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
