/*
 * Chains two value converters so one binding can run a value through both in turn.
 * ValueConverterGroupParameter is a XAML markup extension whose ProvideValue copies its four
 * properties into a ValueConverterGroupParameterValues object. That object arrives in Convert as
 * the parameter and gives each converter its own parameter. Only the forward direction is
 * supported.
 */
using System;
using System.Globalization;
using System.Text;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Converters;

public class ValueConverterGroup : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unpack all converters
        var converter1 = ((ValueConverterGroupParameterValues)parameter).Converter1;
        var converterParameter1 = ((ValueConverterGroupParameterValues)parameter).ConverterParameter1;
        var converter2 = ((ValueConverterGroupParameterValues)parameter).Converter2;
        var converterParameter2 = ((ValueConverterGroupParameterValues)parameter).ConverterParameter2;

        // Convert twice
        var innerValue = converter1.Convert(value, targetType, converterParameter1, culture);
        // Order matters: Converter2 sees Converter1's output rather than the original value, and
        // both are given the binding's final targetType.
        var outerValue = converter2.Convert(innerValue, targetType, converterParameter2, culture);
           
        return outerValue;
    }
        
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }        
}

public class ValueConverterGroupParameter : Microsoft.Maui.Controls.Xaml.IMarkupExtension
{
    /// <summary>
    /// ConverterParameter1 goes only to Converter1, and ConverterParameter2 only to Converter2.
    /// </summary>
    public IValueConverter Converter1 { get; set; }
    public object ConverterParameter1 { get; set; }
    public IValueConverter Converter2 { get; set; }
    public object ConverterParameter2 { get; set; }

    /// <summary>
    /// Returns a new values object holding the properties as they are set when the XAML loader
    /// calls this.
    /// </summary>
    public object ProvideValue(IServiceProvider serviceProvider)
    {
        return new ValueConverterGroupParameterValues
        {
            Converter1 = Converter1,
            ConverterParameter1 = ConverterParameter1,
            Converter2 = Converter2,
            ConverterParameter2 = ConverterParameter2
        };
    }
}

/// <summary>
/// Carrier that Convert casts its parameter to, with the same four properties as the markup
/// extension.
/// </summary>
public class ValueConverterGroupParameterValues
{
    public IValueConverter Converter1 { get; set; }
    public object ConverterParameter1 { get; set; }
    public IValueConverter Converter2 { get; set; }
    public object ConverterParameter2 { get; set; }
}
