using System.Globalization;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Helpers;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when a user of the session filter is the signed-in user (same e-mail as the identity
/// token), to show "Me" beside the name.
/// </summary>
public class IsMeTransactionUserConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not SelectableTransactionUserDto user || string.IsNullOrEmpty(user.Email))
        {
            return false;
        }

        var storage = IPlatformApplication.Current?.Services.GetService<ISecureStorageHelper>();
        if (storage is null)
        {
            return false;
        }

        try
        {
            // Run off the calling thread so that the storage call cannot wait for the UI thread.
            var email = Task.Run(storage.GetCurrentUserEmailAsync).GetAwaiter().GetResult();
            return string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            // Not signed in, or no e-mail in the token: nobody in the list is "me".
            return false;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
