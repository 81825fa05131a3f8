using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Picks one of two values by a bool: TrueValue of the ConditionalConverterParameter when the bound
/// value is true, FalseValue otherwise (false or null), e.g. an opacity of 0.2 while busy and 1 when
/// idle.
/// </summary>
public class ConditionalConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is not ConditionalConverterParameter values)
        {
            throw new ArgumentException("ConditionalConverter needs a ConditionalConverterParameter.", nameof(parameter));
        }

        return value is true ? values.TrueValue : values.FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// The two values of ConditionalConverter. XAML writes it as a markup extension,
/// {converters:ConditionalConverterParameter TrueValue=..., FalseValue=...}; C# creates it with new.
/// </summary>
public class ConditionalConverterParameter : IMarkupExtension
{
    public object TrueValue { get; set; }
    public object FalseValue { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
