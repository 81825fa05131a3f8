/*
 * Builds the item template for vehicle entries: a one-cell grid holding a Vehicle view bound to
 * the nearest ancestor UserViewModel, with its opacity driven by that view model's
 * IsVehicleSelected flag through a conditional converter. Resources are looked up in the page's
 * dictionary first, then in the application's.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Features.User.ContentViews;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.User;

public partial class UserPage : BasePage
{
    private DataTemplate CreateVehicleTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                RowDefinitions = { new RowDefinition(GridLength.Star) }
            };

            var vehicle = new Vehicle();
            // The "." path hands over the whole ancestor view model, so the opacity binding below
            // resolves IsVehicleSelected against UserViewModel rather than the list item.
            vehicle.SetBinding(
                BindableObject.BindingContextProperty,
                new Binding(
                    ".",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));

            var opacityParameter = new ConditionalConverterParameter
            {
                TrueValue = FindResource("opacityFull"),
                FalseValue = FindResource("opacity50")
            };

            vehicle.SetBinding(
                VisualElement.OpacityProperty,
                new Binding(
                    nameof(UserViewModel.IsVehicleSelected),
                    converter: FindResource("ConditionalConverter") as IValueConverter,
                    converterParameter: opacityParameter));

            grid.Children.Add(vehicle);
            return grid;
        });
    }

    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        // A key missing from both dictionaries gives null, so the as-cast of the converter above
        // also yields null.
        return null;
    }
}
