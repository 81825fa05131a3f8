using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Localizations
{
    /// <summary>
    /// Markup extension {localizations:Localization [Key]}: binds a localized text by an indexer
    /// path on Localizator, so the UI updates on a language change. The brackets may be left out.
    /// </summary>
    [ContentProperty(nameof(Path))]
    public class LocalizationExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var path = Path.StartsWith('[') ? Path : "[" + Path + "]";
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = path,
                Source = Localizator.Instance
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
            => ProvideValue(serviceProvider);
    }
}
