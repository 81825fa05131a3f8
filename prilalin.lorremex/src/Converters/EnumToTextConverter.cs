using System.Globalization;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Converters;

/// <summary>
/// An enum value as text. A day of the week gives its name in the app culture, abbreviated when the
/// parameter is 'Short' (DayOfWeek.Monday gives "Mon" in English); any other enum gives its member
/// name. Also a markup extension, so XAML can write Converter={converters:EnumToTextConverter}.
/// </summary>
public class EnumToTextConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var format = PrilalinSettings.CurrentCulture.DateTimeFormat;
        var isShort = string.Equals(parameter as string, "Short", StringComparison.OrdinalIgnoreCase);
        return value switch
        {
            DayOfWeek day => isShort ? format.GetAbbreviatedDayName(day) : format.GetDayName(day),
            Enum other => other.ToString(),
            _ => string.Empty,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
