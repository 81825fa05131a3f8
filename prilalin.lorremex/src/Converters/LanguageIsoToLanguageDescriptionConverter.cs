using System.Globalization;

namespace prilalin.lorremex.Converters;

/// <summary>
/// A language ISO code as the language's own name with a capital, e.g. 'it' gives 'Italiano'; an
/// unknown code is shown as it is.
/// </summary>
public class LanguageIsoToLanguageDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var iso = value as string;
        if (string.IsNullOrWhiteSpace(iso))
        {
            return string.Empty;
        }

        try
        {
            var language = CultureInfo.GetCultureInfo(iso, predefinedOnly: true);
            var name = language.NativeName;
            return char.ToUpper(name[0], language) + name.Substring(1);
        }
        catch (CultureNotFoundException)
        {
            return iso;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
