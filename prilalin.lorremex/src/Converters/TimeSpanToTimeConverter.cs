using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// Lets a TimePicker edit an optional time of day: a time not set yet shows as 00:00, and the
/// picked time goes back as the value. Also a markup extension, so XAML can write
/// Converter={converters:TimeSpanToTimeConverter}.
/// </summary>
public class TimeSpanToTimeConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan span ? span : TimeSpan.Zero;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan span ? span : null;
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
