/*
 * Turns a charging-session transaction into a localized label saying who authorized it. Each
 * conversion looks up the text by key through Localizator.Instance. Only the AuthenticationStatus
 * of a ChargesTransactionDto is read. It is display-only, and binding back raises
 * NotSupportedException.
 */
using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Who authorized a charging session, in words: the signed-in user ("SessionsMySession"), someone
/// else ("SessionsAuthByOther") or nobody ("SessionsNoAuth").
/// </summary>
public class AuthenticationTypeStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not ChargesTransactionDto transaction)
        {
            return string.Empty;
        }

        // Any status other than Me or SomeoneElse falls to the no-authorization text, including
        // any member added to the enum later.
        return transaction.AuthenticationStatus switch
        {
            AuthenticationStatus.Me => Localizator.Instance["SessionsMySession"],
            AuthenticationStatus.SomeoneElse => Localizator.Instance["SessionsAuthByOther"],
            _ => Localizator.Instance["SessionsNoAuth"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
