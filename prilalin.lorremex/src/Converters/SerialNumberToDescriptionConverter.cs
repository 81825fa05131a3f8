using System.Globalization;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The second line of an RFID card row: its serial number behind the localized caption, e.g.
/// "Serial number: 04A1B2"; a card without serial shows nothing.
/// </summary>
public class SerialNumberToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var serial = value as string;
        return string.IsNullOrEmpty(serial) ? string.Empty : $"{Localizator.Instance["RfidSerialNumber"]}: {serial}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
