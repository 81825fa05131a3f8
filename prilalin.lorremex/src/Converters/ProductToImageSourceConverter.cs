using System.Globalization;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The picture file of a wallbox model, e.g. Products.PrilalinBoxC gives
/// "product_prilalinboxc.png". With a Sockets parameter the picture of that socket of a two-socket
/// model is asked for: "product_urbansocket_left.png" or "_right".
/// </summary>
public class ProductToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Products product)
        {
            return null;
        }

        var name = $"product_{product.ToString().ToLowerInvariant()}";
        return parameter switch
        {
            Sockets.Primary => $"{name}_left.png",
            Sockets.Secondary => $"{name}_right.png",
            _ => $"{name}.png",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
