using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A member role in words: administrator gives the localized "Admin", base member "BaseMember".
/// With the parameter True it is upper-cased, as on the badge of a member row.
/// </summary>
public class RoleDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not MemberRole role)
        {
            return string.Empty;
        }

        var text = role == MemberRole.Administrator ? Localizator.Instance["Admin"] : Localizator.Instance["BaseMember"];
        var upper = bool.TryParse(parameter?.ToString(), out var badge) && badge;
        return upper ? text.ToUpper(PrilalinSettings.CurrentCulture) : text;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
