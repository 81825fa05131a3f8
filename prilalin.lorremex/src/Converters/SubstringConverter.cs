/*
 * Cuts a substring out of a bound value's string form. The start and length are set in XAML on the
 * SubstringConverterParameter markup extension, which packs them into a
 * SubstringConverterParameterValues object that Convert receives as its parameter.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Converters;

public class SubstringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter is expected to be the object built by
        // SubstringConverterParameter.ProvideValue.
        var parameterValues = parameter as SubstringConverterParameterValues;
        var str = value.ToString();
        var length = parameterValues.Length;

        // Zero means "to the end": for "ABCDEF" with StartIndex 2 and Length 0, length becomes 6 -
        // 2 = 4 and the result is "CDEF".
        if (length == 0)
        {
            length = str.Length - parameterValues.StartIndex;
        }

        // StartIndex and length must lie within the string, as String.Substring requires.
        return str.Substring(parameterValues.StartIndex, length);
    }
        
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class SubstringConverterParameter : Microsoft.Maui.Controls.Xaml.IMarkupExtension
{
    public int StartIndex { get; set; }
    public int Length { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        return new SubstringConverterParameterValues
        {
            StartIndex = StartIndex,
            Length = Length
        };
    }
}

public class SubstringConverterParameterValues
{
    public int StartIndex { get; set; }
    public int Length { get; set; }
}
