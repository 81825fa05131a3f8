/*
 * Lets XAML show a localized string by turning a key into a one-way binding to the indexer of
 * Localizator.Instance.
 */
using System.Resources;
using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Localizations
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>, IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// XAML creates the extension with this constructor and sets the positional key through
        /// the content property Text.
        /// </summary>
        public TranslateExtension()
        {
        }

        public TranslateExtension(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The untyped IMarkupExtension call forwards to the typed ProvideValue, so both paths
        /// return the same binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
            => ProvideValue(serviceProvider);

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "[" + Text + "]",
                Source = Localizator.Instance
            };
            return binding;
        }
    }
}
