/*
 * Builds the data template that shows the user's recharges inside a one-cell grid, bound to the
 * page's view model and not to each item, with its opacity set by whether a transaction is
 * selected.
 */
using prilalin.lorremex.BLE;
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Features.User.ContentViews;
using prilalin.lorremex.Localizations;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.User;


#pragma warning restore XFC001
public partial class UserPage : BasePage
{
    private DataTemplate CreateRechargesTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                RowDefinitions = { new RowDefinition(GridLength.Star) }
            };

            var recharges = new Recharges();
            // Binding "." to the nearest ancestor binding context of type UserViewModel makes the
            // Recharges view use the page's view model, whatever item the template is applied to.
            recharges.SetBinding(BindableObject.BindingContextProperty,
                new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));
            // When IsTransactionSelected is true the converter yields the "opacityFull" resource,
            // and when false the "opacity50" resource.
            recharges.SetBinding(VisualElement.OpacityProperty,
                new Binding(nameof(UserViewModel.IsTransactionSelected),
                    converter: LookupResource("ConditionalConverter") as IValueConverter,
                    converterParameter: new ConditionalConverterParameter
                    {
                        TrueValue = LookupResource("opacityFull"),
                        FalseValue = LookupResource("opacity50")
                    }));

            grid.Children.Add(recharges);
            return grid;
        });
    }

    /// <summary>
    /// Page resources are checked before application resources, so a page key overrides an app-wide
    /// key of the same name; a key found in neither gives null.
    /// </summary>
    private object LookupResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
