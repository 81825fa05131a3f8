using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A time of day of a schedule range as "HH:mm", e.g. 8 h 30 min gives "08:30"; a range end not set
/// yet gives "--:--". Also a markup extension, so XAML can write
/// Converter={converters:TimeSpanToTextConverter}.
/// </summary>
public class TimeSpanToTextConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan span ? span.ToString(@"hh\:mm", CultureInfo.InvariantCulture) : "--:--";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
