/*
 * Turns a wallbox model into its display name for a label binding; the mapping is one-way only.
 */
using System.Globalization;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The model name of a wallbox, e.g. Products.PrilalinBoxShareSocket gives "PrilalinBox Share
/// Socket".
/// </summary>
public class ProductToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Each listed Products member has a fixed name that is not localized. Any other value,
        // including null or an object that is not a Products value, falls to the localized "NA"
        // text.
        return value switch
        {
            Products.PrilalinBoxC => "PrilalinBox C",
            Products.PrilalinBoxMax => "PrilalinBox Max",
            Products.PrilalinBoxShareTethered => "PrilalinBox Share Tethered",
            Products.PrilalinBoxShareSocket => "PrilalinBox Share Socket",
            Products.PrilalinBoxHomeTethered => "PrilalinBox Home Tethered",
            Products.PrilalinBoxHomeSocket => "PrilalinBox Home Socket",
            Products.PrilalinBoxChargy => "PrilalinBox Chargy",
            Products.UrbanTethered => "Urban Tethered",
            Products.UrbanSocket => "Urban Socket",
            _ => Localizator.Instance["NA"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A two-way binding that tries to write a label back gets NotSupportedException.
        throw new NotSupportedException();
    }
}
