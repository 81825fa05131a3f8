/*
 * Builds in code the view for an energy template: a one-cell grid holding an Energy view bound to
 * the nearest ancestor NetworkViewModel, whose opacity follows IsEnergySelected. Converter and
 * opacity values come from application-wide resources.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Features.Network.ContentViews;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
    private sealed partial class EnergyTemplateContent
    {
        internal NetworkPage root;

        internal object LoadDataTemplate()
        {
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                RowDefinitions = { new RowDefinition(GridLength.Star) }
            };

            var energy = new Energy();
            // The "." path with FindAncestorBindingContext gives Energy the ancestor's
            // NetworkViewModel as its context, not the item the template is applied to.
            energy.SetBinding(BindableObject.BindingContextProperty,
                new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NetworkViewModel))));
            // The path resolves against the context set above: true gives opacityFull, false gives
            // opacity50.
            energy.SetBinding(VisualElement.OpacityProperty,
                new Binding(nameof(NetworkViewModel.IsEnergySelected),
                    converter: FindResource("ConditionalConverter") as IValueConverter,
                    converterParameter: new ConditionalConverterParameter
                    {
                        TrueValue = FindResource("opacityFull"),
                        FalseValue = FindResource("opacity50")
                    }));

            grid.Children.Add(energy);
            return grid;
        }

        private static object FindResource(string key)
        {
            // Yields null when there is no current application or the key is absent.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value)
                ? value
                : null;
        }
    }
}
