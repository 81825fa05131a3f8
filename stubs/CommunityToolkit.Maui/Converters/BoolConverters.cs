// Stand-in for CommunityToolkit.Maui's converters (not served here): InvertedBoolConverter, IsEqualConverter,
// IsNotEqualConverter, IsNullConverter, IsNotNullConverter, IsListNotNullOrEmptyConverter, IntToBoolConverter,
// EnumToBoolConverter, DateTimeOffsetConverter.
using System.Collections;
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

/// <summary>true ↔ false, both ways; null counts as false.</summary>
public class InvertedBoolConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !IsTrue(value);

    public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !IsTrue(value);

    static bool IsTrue(object value) => value switch
    {
        null => false,
        bool b => b,
        _ => throw new ArgumentException($"InvertedBoolConverter expects a bool, got {value.GetType().Name}.", nameof(value))
    };
}

/// <summary>Whether the value equals the ConverterParameter.</summary>
public class IsEqualConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);
}

/// <summary>Whether the value differs from the ConverterParameter.</summary>
public class IsNotEqualConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !Equals(value, parameter);
}

/// <summary>Whether the value is null.</summary>
public class IsNullConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is null;
}

/// <summary>Whether the value is not null.</summary>
public class IsNotNullConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not null;
}

/// <summary>Whether the value is a sequence with at least one element.</summary>
public class IsListNotNullOrEmptyConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IEnumerable list && list.Cast<object>().Any();
}

/// <summary>0 → false, any other integer → true.</summary>
public class IntToBoolConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is not null && System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
}

/// <summary>Whether the enum value equals the enum value given as ConverterParameter.</summary>
public class EnumToBoolConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Enum enumValue)
        {
            return false;
        }
        return parameter is Enum wanted && enumValue.Equals(wanted);
    }
}

/// <summary>DateTimeOffset → its DateTime.</summary>
public class DateTimeOffsetConverter : ValueConverterExtension
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        DateTimeOffset offset => offset.DateTime,
        null => null,
        _ => throw new ArgumentException($"DateTimeOffsetConverter expects a DateTimeOffset, got {value.GetType().Name}.", nameof(value))
    };
}
