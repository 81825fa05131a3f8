using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True when the chosen member role is not the administrator role; only base members are given
/// wallboxes to associate.
/// </summary>
public class IsMemberRoleDescriptionNotAdmin : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is MemberRole role && role != MemberRole.Administrator;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
