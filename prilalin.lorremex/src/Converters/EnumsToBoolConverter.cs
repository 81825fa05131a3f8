using System.Collections;
using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Whether an enum value is one of the values given as parameter (one value or a list of them),
/// e.g. DayOfWeek.Monday with [Monday, Friday] gives true; without a parameter it is false. Also a
/// markup extension, so XAML can write Converter={converters:EnumsToBoolConverter}.
/// </summary>
public class EnumsToBoolConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Enum enumValue)
        {
            return false;
        }

        return parameter switch
        {
            Enum wanted => enumValue.Equals(wanted),
            IEnumerable wanted and not string => wanted.Cast<object>().Contains(enumValue),
            _ => false,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
