using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A network member as "Name Surname", or the e-mail when the user has no name. With the parameter
/// True the signed-in member gets the localized "(Me)" behind it.
/// </summary>
public class UserToFullnameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var member = value as MemberNetworkDto;
        var user = member?.MemberDto?.User ?? (value as MemberDto)?.User ?? value as UserDto;
        if (user is null)
        {
            return string.Empty;
        }

        var fullName = $"{user.UserAttribute?.Name} {user.UserAttribute?.Surname}".Trim();
        if (fullName.Length == 0)
        {
            fullName = user.Email ?? string.Empty;
        }

        var markMe = bool.TryParse(parameter?.ToString(), out var mark) && mark;
        return markMe && member is { IsMe: true } ? $"{fullName} ({Localizator.Instance["Me"]})" : fullName;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
