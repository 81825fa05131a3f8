// Stand-in for CommunityToolkit.Maui's CompareConverter (not served here): compares the bound value with
// ComparingValue and returns a bool, or TrueObject / FalseObject when they are set.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public enum OperatorType
{
    Equal,
    Greater
}

public class CompareConverter : ValueConverterExtension
{
    public IComparable ComparingValue { get; set; }

    public OperatorType ComparisonOperator { get; set; }

    public object TrueObject { get; set; }

    public object FalseObject { get; set; }

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (ComparingValue is null)
        {
            throw new InvalidOperationException("CompareConverter needs a ComparingValue.");
        }
        if ((TrueObject is null) != (FalseObject is null))
        {
            throw new InvalidOperationException("CompareConverter needs both TrueObject and FalseObject, or neither.");
        }

        var result = value is not null && Compare(value);
        if (TrueObject is null)
        {
            return result;
        }
        return result ? TrueObject : FalseObject;
    }

    bool Compare(object value)
    {
        // A bound int compared with an x:Decimal threshold: bring the value to the threshold's type first.
        if (value.GetType() != ComparingValue.GetType() && value is IConvertible && ComparingValue is IConvertible)
        {
            value = System.Convert.ChangeType(value, ComparingValue.GetType(), CultureInfo.InvariantCulture);
        }
        if (value is not IComparable comparable)
        {
            throw new ArgumentException($"CompareConverter expects a comparable value, got {value.GetType().Name}.", nameof(value));
        }

        var sign = Math.Sign(comparable.CompareTo(ComparingValue));
        return ComparisonOperator switch
        {
            OperatorType.Equal => sign == 0,
            OperatorType.Greater => sign > 0,
            _ => throw new NotSupportedException(ComparisonOperator.ToString())
        };
    }
}
