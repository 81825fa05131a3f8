using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Localizations
{
    /// <summary>
    /// Markup extension {localizations:Localizator Key} or
    /// {localizations:Localizator StringFormat='{0}*', Path=Key}: binds the localized text of Key
    /// on Localizator, optionally formatted. XAML finds this class before Localizator itself.
    /// </summary>
    [ContentProperty(nameof(Path))]
    public class LocalizatorExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// The resource key, without brackets.
        /// </summary>
        public string Path { get; set; }

        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "[" + Path + "]",
                Source = Localizator.Instance,
                StringFormat = StringFormat
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
            => ProvideValue(serviceProvider);
    }
}
