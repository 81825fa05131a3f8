using System.Globalization;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;
using System.Collections;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether a list row has an RFID link: for a member row (first value) whether one of the network
/// cards (second value) is associated with the member's e-mail; for a card row whether one of the
/// network members owns it.
/// </summary>
public class HasMemberRfidConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length < 2 || values[1] is not IEnumerable list)
        {
            return false;
        }

        return values[0] switch
        {
            MemberNetworkDto member => list.OfType<RfidDto>()
                .Any(rfid => IsSameUser(rfid.AssociatedUser, member.MemberDto?.User?.Email)),
            RfidDto rfid => list.OfType<MemberNetworkDto>()
                .Any(member => IsSameUser(rfid.AssociatedUser, member.MemberDto?.User?.Email)),
            _ => false,
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static bool IsSameUser(string associatedUser, string email)
    {
        return !string.IsNullOrEmpty(associatedUser) && string.Equals(associatedUser, email, StringComparison.OrdinalIgnoreCase);
    }
}
