// Stand-in for CommunityToolkit.Maui's VariableMultiValueConverter (not served here): combines several bool
// bindings into one (All / Any).
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CommunityToolkit.Maui.Converters;

public enum MultiBindingCondition
{
    All,
    Any
}

public class VariableMultiValueConverter : IMultiValueConverter, IMarkupExtension<IMultiValueConverter>
{
    public MultiBindingCondition ConditionType { get; set; }

    /// <summary>All: every value is true. Any: at least one value is true. A value that is not a bool counts as false.</summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is null || values.Length == 0)
        {
            return false;
        }
        return ConditionType switch
        {
            MultiBindingCondition.All => values.All(v => v is true),
            MultiBindingCondition.Any => values.Any(v => v is true),
            _ => throw new NotSupportedException(ConditionType.ToString())
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException("VariableMultiValueConverter converts one way only.");

    public IMultiValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
