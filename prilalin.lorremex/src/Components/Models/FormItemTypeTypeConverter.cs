/*
 * Turns XAML attribute text into a FormItemType and back. ConvertFrom accepts only strings and
 * names the allowed values when it fails. ConvertTo writes the member name back and hands every
 * other case to the base TypeConverter.
 */
using System.ComponentModel;
using System.Globalization;

namespace prilalin.lorremex.Components.Models;

/// <summary>
/// Reads a FormItemType from its member name, so XAML can write FormItemType="Picker".
/// </summary>
public class FormItemTypeTypeConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
	}

	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		// Parsing trims the text and ignores case. For example, " picker " trims to "picker" and
		// parses as Picker. Enum.TryParse also accepts a number, so "3" reads as Picker.
		if (value is string text && Enum.TryParse(text.Trim(), true, out FormItemType type))
		{
			return type;
		}

		// A value that is not a string, or text that matches no member, lands here. The message
		// lists PlainEntry, NumericEntry, UrlEntry and Picker.
		throw new FormatException($"'{value}' is not a FormItemType; expected one of {string.Join(", ", Enum.GetNames<FormItemType>())}.");
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		// Only a FormItemType asked for as a string is written as its name; any other pair goes to
		// the base converter.
		return destinationType == typeof(string) && value is FormItemType type ? type.ToString() : base.ConvertTo(context, culture, value, destinationType);
	}
}
