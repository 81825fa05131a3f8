// Stand-in for CommunityToolkit.Maui's converter base (not served here): every toolkit converter is also a
// markup extension returning itself, so XAML can write Converter={toolkit:InvertedBoolConverter} inline.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CommunityToolkit.Maui.Converters;

public abstract class ValueConverterExtension : IValueConverter, IMarkupExtension<IValueConverter>
{
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException($"{GetType().Name} converts one way only.");

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
