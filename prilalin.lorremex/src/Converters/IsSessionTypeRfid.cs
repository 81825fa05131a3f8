using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when a session was started with an RFID card, with or without a linked app user.
/// </summary>
public class IsSessionTypeRfid : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is ChargesTransactionDto transaction
            && transaction.SessionType is SessionType.SessionTypeRFID or SessionType.SessionTypeAuthWithRFID;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
