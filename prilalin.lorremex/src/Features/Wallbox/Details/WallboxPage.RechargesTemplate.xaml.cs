/*
 * Builds the wallbox page around its view model and supplies a template that shows a Recharges
 * view in a one-cell grid, bound to the RechargesVM of the nearest ancestor whose context is a
 * WallboxPageViewModel.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class WallboxPage : BasePage
{
    public WallboxPage(WallboxPageViewModel viewModel)
    {
        // Set before InitializeComponent so bindings created while loading the markup already have
        // a source.
        BindingContext = viewModel;
        InitializeComponent();
    }

    private static DataTemplate CreateRechargesTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                RowDefinitions = { new RowDefinition(GridLength.Star) }
            };

            var recharges = new Recharges();
            // Looking up the ancestor ignores whatever item the template is applied to.
            recharges.SetBinding(
                BindingContextProperty,
                new Binding(
                    "RechargesVM",
                    source: new RelativeBindingSource(
                        RelativeBindingSourceMode.FindAncestorBindingContext,
                        typeof(WallboxPageViewModel))));

            grid.Children.Add(recharges);
            return grid;
        });
    }
}
