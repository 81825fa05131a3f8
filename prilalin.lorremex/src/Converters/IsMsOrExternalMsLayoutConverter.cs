using System.Globalization;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.Converters;

/// <summary>
/// True for a master/slave network, local or external master; the wiring section is shown only for
/// these.
/// </summary>
public class IsMsOrExternalMsLayoutConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is NetworkType.MasterSlave or NetworkType.ExternalMaster;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
