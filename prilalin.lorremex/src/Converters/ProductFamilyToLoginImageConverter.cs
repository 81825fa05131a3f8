using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The large picture of a wallbox family shown while connecting and after pairing, e.g.
/// ProductFamilies.Urban gives "login_urban.png"; an unknown family gives the generic
/// "login_image".
/// </summary>
public class ProductFamilyToLoginImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            ProductFamilies.PrilalinBoxC => "login_prilalinboxc.png",
            ProductFamilies.PrilalinBoxMax => "login_prilalinboxmax.png",
            ProductFamilies.PrilalinBoxShare => "login_prilalinboxshare.png",
            ProductFamilies.PrilalinBoxHome => "login_prilalinboxhome.png",
            ProductFamilies.PrilalinBoxChargy => "login_prilalinboxchargy.png",
            ProductFamilies.Urban => "login_urban.png",
            _ => "login_image",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
