// Stand-in for DevExpress.Maui.Controls' TabItemLength and Internal.TabItemLengthConverter (not served here):
// the width of a tab header, "*" / "2*" (share of the row) or a number of device units.
using System.ComponentModel;
using System.Globalization;

namespace DevExpress.Maui.Controls
{
    [TypeConverter(typeof(Internal.TabItemLengthConverter))]
    public readonly struct TabItemLength
    {
        public TabItemLength(double value, bool isStar)
        {
            Value = value;
            IsStar = isStar;
        }

        public double Value { get; }

        public bool IsStar { get; }

        public override string ToString() =>
            IsStar ? $"{Value.ToString(CultureInfo.InvariantCulture)}*" : Value.ToString(CultureInfo.InvariantCulture);
    }
}

namespace DevExpress.Maui.Controls.Internal
{
    public class TabItemLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is not string text)
            {
                return base.ConvertFrom(context, culture, value);
            }

            text = text.Trim();
            if (text.EndsWith('*'))
            {
                var factor = text.Length == 1 ? 1 : double.Parse(text[..^1], CultureInfo.InvariantCulture);
                return new TabItemLength(factor, true);
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var length))
            {
                return new TabItemLength(length, false);
            }
            throw new FormatException($"\"{text}\" is not a tab item length (\"*\", \"2*\" or a number).");
        }
    }
}
