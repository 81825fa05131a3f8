using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when a session was started with an RFID card that no app user is linked to; the list then
/// shows the card serial.
/// </summary>
public class IsSessionTypeRfidAnonymous : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is ChargesTransactionDto transaction && transaction.SessionType == SessionType.SessionTypeRFID;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
