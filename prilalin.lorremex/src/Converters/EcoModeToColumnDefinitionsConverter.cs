using System.Globalization;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.Converters;

/// <summary>
/// The columns of the eco-mode row: one column when no eco mode is active, two equal columns (mode
/// and its settings) otherwise.
/// </summary>
public class EcoModeToColumnDefinitionsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var columns = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star));
        if (value is EcoModeType mode && mode != EcoModeType.Nothing)
        {
            columns.Add(new ColumnDefinition(GridLength.Star));
        }

        return columns;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
